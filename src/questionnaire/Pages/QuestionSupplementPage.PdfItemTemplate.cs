/*
 * Builds the item template for PDF entries: each item shows its Filename inside a styled frame,
 * which is hidden unless IsPdfConverter accepts the item.
 */
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;


namespace Questionnaire.Core.Pages
{
    public partial class QuestionSupplementPage : BasePage<QuestionSupplementViewModel>
    {
        private DataTemplate LoadPdfItemTemplate()
        {
            // The factory runs for each displayed item, so every item gets its own controls and
            // the resource lookups happen at that time.
            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                var root = new StackLayout();

                Frame frame = new Frame()
                {
                    Style = (Style)Resources["ItemFrameStyle"]
                };
                // Path "." binds to the item itself, and the converter turns it into the frame's
                // visibility.
                frame.SetBinding(IsVisibleProperty, new Binding(".", BindingMode.TwoWay, converter: (IValueConverter)Resources["IsPdfConverter"]));

                var stack = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(0),
                    Padding = new Thickness(5, 0, 0, 0)
                };

                // The label's container is given a fixed height of 70.
                var grid = new StackLayout()
                {
                    HeightRequest = 70
                };

                var fileName = new Label();
                fileName.SetBinding(Label.TextProperty, new Binding("Filename"));
                grid.Children.Add(fileName);

                stack.Children.Add(grid);
                // The final nesting is root, frame, stack, grid, label.
                frame.Content = stack;
                root.Children.Add(frame);
                return root;
            });
            return dataTemplate;
        }

    }
}
