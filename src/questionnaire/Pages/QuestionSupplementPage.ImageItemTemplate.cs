/*
 * Builds the item template that shows a bound item's byte content as an image inside a styled
 * frame. Converters and the frame style are fetched by key, first from the page's resources and
 * then from the application's. Each created item's image visibility depends on its Deleted value,
 * and the frame's visibility on the whole item, each through a looked-up converter.
 */
using Questionnaire.Core.Converters;
using Questionnaire.Core.Resources;
using Questionnaire.Core.ViewModels;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Questionnaire.Core.Pages
{
    public partial class QuestionSupplementPage : BasePage<QuestionSupplementViewModel>
    {
        private DataTemplate CreateImageItemTemplate()
        {
            // The factory runs for each item the template creates, so every item gets its own
            // controls and bindings.
            return new DataTemplate(() =>
            {
                var image = new Image
                {
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Start,
                    HeightRequest = 200,
                    WidthRequest = 250
                };
                image.SetBinding(Image.SourceProperty,
                    new Binding("Content", BindingMode.OneWay, (IValueConverter)FindPageResource("ByteArrayToImageSource")));
                image.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Deleted", BindingMode.Default, (IValueConverter)FindPageResource("NegateBooleanConverter")));

                var imageHolder = new StackLayout();
                imageHolder.Children.Add(image);

                var content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(0),
                    Padding = new Thickness(5, 0, 0, 0)
                };
                content.Children.Add(imageHolder);

                var frame = new Frame
                {
                    Style = (Style)FindPageResource("ItemFrameStyle"),
                    Content = content
                };
                // The "." path hands the whole item, not one property, to the converter.
                frame.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding(".", BindingMode.TwoWay, (IValueConverter)FindPageResource("IsImageConverter")));

                var itemRoot = new StackLayout();
                itemRoot.Children.Add(frame);
                return itemRoot;
            });
        }

        /// <summary>
        /// Page resources win over application ones; a key found in neither yields null, which the
        /// casts above pass through unchanged.
        /// </summary>
        private object FindPageResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
