/*
 * Builds, in code, the list cell for a signature question on the submit page, and looks up styles
 * and converters by key. CreateSignatureCell nests a frame, a white grid and a vertical stack that
 * holds an optional section header, the question row, and an expandable part with the signature
 * image and four buttons made by CreateSignatureButton. Item properties bind through the cell's
 * own binding context, while commands bind to MainListView's binding context and get the row item
 * as their parameter. FindResourceValue is called for each style and converter while the cell is
 * built, so a missing key stops construction.
 */
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
        private ViewCell CreateSignatureCell()
        {
            var cell = new ViewCell();

            var frame = new Frame
            {
                Style = (Style)FindResourceValue("ItemFrameStyle")
            };
            // The frame's padding and background are bound, and the inner grid is white, so the
            // padded strip shows in FrameBorderColor around the content, FrameBorderWidth thick.
            frame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
            frame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");

            var cellGrid = new Grid
            {
                Style = (Style)FindResourceValue("CellGridStyle"),
                BackgroundColor = Color.White
            };

            var contentStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill
            };

            var sectionHeader = new StackLayout();
            sectionHeader.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
            sectionHeader.Style = (Style)FindResourceValue("QuestionHeaderStyle");

            var sectionHeaderLabel = new Label();
            sectionHeaderLabel.SetBinding(Label.TextProperty, "SectionHeader");
            sectionHeaderLabel.Style = (Style)FindResourceValue("HeaderLabelStyle");
            sectionHeader.Children.Add(sectionHeaderLabel);
            contentStack.Children.Add(sectionHeader);

            var questionGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            // The star column gives the question text all width left over, and the two auto
            // columns size to their content; only columns 0 and 1 get children here.
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var questionLabel = new Label
            {
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(questionLabel, 0);
            questionLabel.SetBinding(Label.TextProperty, "Question");

            var questionTap = new TapGestureRecognizer();
            // The source is MainListView, so the path reaches its BindingContext rather than the
            // row item; the "." parameter binding on the next line hands the row item to the
            // command.
            questionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.QuestionLabelCommand", source: MainListView));
            questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            questionLabel.GestureRecognizers.Add(questionTap);
            questionGrid.Children.Add(questionLabel);

            var requiredIcon = new ImageButton();
            Grid.SetColumn(requiredIcon, 1);
            // The icon image comes from Incomplete through the converter, while visibility comes
            // from RequiredSTO, so an item with RequiredSTO false shows no icon whatever its
            // Incomplete value.
            requiredIcon.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)FindResourceValue("RequiredControlIconConverter")));
            requiredIcon.Style = (Style)FindResourceValue("ButtonIconStyle");
            requiredIcon.SetBinding(VisualElement.IsVisibleProperty, "RequiredSTO");
            questionGrid.Children.Add(requiredIcon);
            contentStack.Children.Add(questionGrid);

            var expandedStack = new StackLayout();
            // The image and all four buttons sit inside this stack, so they are hidden whenever
            // the item's IsExpanded is false.
            expandedStack.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");

            var imageStack = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 5)
            };

            var signatureImage = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 90d,
                WidthRequest = 120d,
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.White
            };
            // OneWay, so the image only reads BinaryValue through the converter and never writes
            // it back.
            signatureImage.SetBinding(Image.SourceProperty, new Binding("BinaryValue", BindingMode.OneWay, (IValueConverter)FindResourceValue("ByteArrayToImageSource")));
            imageStack.Children.Add(signatureImage);
            expandedStack.Children.Add(imageStack);

            var buttonsLayout = new WrapLayout();
            buttonsLayout.Children.Add(CreateSignatureButton("Clear", "BindingContext.ClearSignatureCommand"));
            buttonsLayout.Children.Add(CreateSignatureButton("Upload Image", "BindingContext.UploadSignatureCommand"));
            buttonsLayout.Children.Add(CreateSignatureButton("Capture Image", "BindingContext.TakeSignatureCommand"));
            buttonsLayout.Children.Add(CreateSignatureButton("Sign Digitally", "BindingContext.SignDigitalSignatureCommand"));
            expandedStack.Children.Add(buttonsLayout);
            contentStack.Children.Add(expandedStack);

            cellGrid.Children.Add(contentStack);
            frame.Content = cellGrid;
            cell.View = frame;
            return cell;
        }

        /// <summary>
        /// commandPath is resolved against MainListView, not the item, so callers pass paths
        /// starting with "BindingContext." to reach the page's view model commands.
        /// </summary>
        private Button CreateSignatureButton(string text, string commandPath)
        {
            var button = new Button
            {
                Style = (Style)FindResourceValue("ButtonStyle"),
                Text = text,
                WidthRequest = 150d
            };
            button.SetBinding(Button.CommandProperty, new Binding(commandPath, source: MainListView));
            button.SetBinding(Button.CommandParameterProperty, ".");
            return button;
        }

        private object FindResourceValue(string key)
        {
            // Page resources are checked first, so a page key hides an application key of the same
            // name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            // A key found in neither dictionary ends cell creation with this exception instead of
            // producing a null style or converter.
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
