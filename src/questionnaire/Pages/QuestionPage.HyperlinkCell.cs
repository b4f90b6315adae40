/*
 * Builds, in code, the list cell that shows one questionnaire question with a hyperlink answer.
 * The cell is a white grid holding a vertical stack: an optional section header strip, then a
 * framed row with the question text followed by a link label. Every shown value comes from
 * bindings on the cell's binding context, so one cell can display whichever item it is bound to.
 * Styles and converters are fetched by key through FindResource.
 */
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Database;
using Questionnaire.Core.Database.Model;
using Questionnaire.Core.ViewModels;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms.Android;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        private ViewCell CreateQuestionCell()
        {
            var cell = new ViewCell();

            var cellGrid = new Grid
            {
                Style = (Style)FindResource("CellGridStyle"),
                BackgroundColor = Color.White
            };

            var content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0)
            };

            var headerGrid = new Grid
            {
                Style = (Style)FindResource("QuestionHeaderStyle")
            };
            // The header's visibility and background are bound separately. DisplaySectionHeader
            // decides whether it shows at all, and SectionNA is mapped to a colour by the
            // converter resource.
            headerGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
            headerGrid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("SectionNA", converter: (IValueConverter)FindResource("SectionNABGColorConverter")));
            // The label sits in the star column. The two Auto columns hold no children here, so
            // they take zero width.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var headerLabel = new Label();
            Grid.SetColumn(headerLabel, 0);
            headerLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
            headerLabel.Style = (Style)FindResource("HeaderLabelStyle");
            headerLabel.BackgroundColor = Color.Transparent;
            headerLabel.Padding = new Thickness(0, 3, 0, 0);
            headerGrid.Children.Add(headerLabel);
            content.Children.Add(headerGrid);

            var itemFrame = new Frame
            {
                Style = (Style)FindResource("ItemFrameStyle")
            };
            // The frame's visibility is bound to ShowSection, independently of the header. A row
            // can therefore show its header while hiding its question body, or the reverse.
            itemFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSection"));

            var frameContent = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = Color.White
            };

            var questionGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            Grid.SetColumn(questionGrid, 0);
            // The 30 and 8 unit columns stay empty, so the question stack in column 2 starts 38
            // units from the left edge.
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var questionStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(questionStack, 2);

            var questionLabel = new Label();
            questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));
            questionLabel.Style = (Style)FindResource("LabelWithThemeStyle");
            questionStack.Children.Add(questionLabel);

            var hyperlink = new HyperlinkLabel();
            // Text and Url both read TextValue but through different converters. One stored answer
            // string therefore yields both the displayed wording and the link target.
            hyperlink.SetBinding(Label.TextProperty,
                new Binding("TextValue", converter: (IValueConverter)FindResource("HyperlinkDisplayTextConverter")));
            hyperlink.SetBinding(HyperlinkLabel.UrlProperty,
                new Binding("TextValue", converter: (IValueConverter)FindResource("HyperlinkUrlConverter")));
            hyperlink.HorizontalOptions = LayoutOptions.StartAndExpand;
            questionStack.Children.Add(hyperlink);

            questionGrid.Children.Add(questionStack);
            frameContent.Children.Add(questionGrid);
            itemFrame.Content = frameContent;
            content.Children.Add(itemFrame);
            cellGrid.Children.Add(content);
            // Nothing is bound until a binding context is assigned to this cell. Until then the
            // bindings above resolve against no item.
            cell.View = cellGrid;
            return cell;
        }
    }
}
