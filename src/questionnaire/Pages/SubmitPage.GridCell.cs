/*
 * Builds the cell template for each question in the submit page's list. Each cell's bindings
 * resolve against its own list item, except the grid button's command, which comes from the list
 * view's binding context. The cell shows an optional section header, the question text and two
 * icon buttons.
 */
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
        private ViewCell CreateQuestionItemCell()
        {
            var frame = new Frame
            {
                Style = (Style)FindStaticResource("ItemFrameStyle")
            };
            // The frame's background colour shows only in this padding, because the white cellGrid
            // fills the rest. FrameBorderWidth therefore acts as the border thickness: a value of
            // 2 gives a 2-unit ring in FrameBorderColor.
            frame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
            frame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));

            var cellGrid = new Grid
            {
                Style = (Style)FindStaticResource("CellGridStyle"),
                BackgroundColor = Color.White
            };

            var outerStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill
            };

            var contentStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            var sectionHeaderStack = new StackLayout();
            // The header block is hidden for items whose DisplaySectionHeader is false, so only
            // items that set it show a section title above the question.
            sectionHeaderStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
            sectionHeaderStack.Style = (Style)FindStaticResource("QuestionHeaderStyle");

            var sectionHeaderLabel = new Label();
            sectionHeaderLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
            sectionHeaderLabel.Style = (Style)FindStaticResource("HeaderLabelStyle");
            sectionHeaderStack.Children.Add(sectionHeaderLabel);
            contentStack.Children.Add(sectionHeaderStack);

            var questionGrid = new Grid
            {
                Style = (Style)FindStaticResource("NoPaddingCellGridStyle")
            };
            // The star column takes whatever width the two Auto icon columns leave over. The
            // question text gives way on narrow screens while the icons keep their natural size.
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var questionLabel = new Label();
            Grid.SetColumn(questionLabel, 0);
            questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));
            questionLabel.FontAttributes = FontAttributes.Bold;
            questionGrid.Children.Add(questionLabel);

            var gridButton = new ImageButton();
            Grid.SetColumn(gridButton, 1);
            gridButton.SetBinding(ImageButton.SourceProperty, new Binding("CanvasImageFile"));
            gridButton.Style = (Style)FindStaticResource("ButtonIconStyle");
            // The cell's binding context is the item, which does not hold this command. The
            // binding instead reads GotoGridCommand from MainListView's context, and "." passes
            // the item itself as the parameter.
            gridButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoGridCommand", source: MainListView));
            gridButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            questionGrid.Children.Add(gridButton);

            var requiredButton = new ImageButton();
            Grid.SetColumn(requiredButton, 2);
            // The converter turns the item's Incomplete value into the icon shown. The icon
            // appears only when Mandatory is true.
            requiredButton.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)FindStaticResource("RequiredControlIconConverter")));
            requiredButton.Style = (Style)FindStaticResource("ButtonIconStyle");
            requiredButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mandatory"));
            questionGrid.Children.Add(requiredButton);

            contentStack.Children.Add(questionGrid);
            outerStack.Children.Add(contentStack);
            cellGrid.Children.Add(outerStack);
            frame.Content = cellGrid;

            return new ViewCell { View = frame };
        }
    }
}
