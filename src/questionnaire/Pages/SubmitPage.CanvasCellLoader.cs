/*
 * Builds, in code, the list cell for each question on the submit page. Each cell is a ViewCell
 * holding a Frame that wraps a white grid, with an optional section header above a three-column
 * row: the question text, a canvas button and a required-indicator icon. Styles and the icon
 * converter are looked up by key through FindResource. The canvas button runs a command taken from
 * the list view's binding context and passes the cell's own item as the parameter.
 */
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Questionnaire.Core.CustomControls;
using Xamarin.Forms.PlatformConfiguration;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
        public SubmitPage()
        {
            // InitializeComponent loads the page's compiled XAML.
            this.InitializeComponent();
        }

        private sealed partial class QuestionItemTemplate
        {
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                // Each cell gets its own name scope, so names registered inside one cell cannot
                // clash with those in other cells or on the page.
                NameScope.SetNameScope(cell, new NameScope());

                var frame = new Frame();
                // A key that is not found makes FindResource return null, so the cast leaves the
                // style unset rather than throwing.
                frame.Style = (Style)FindResource("ItemFrameStyle");
                // The padding shows the frame's background around the white grid as a border: a
                // FrameBorderWidth of 2 draws a band 2 units wide in FrameBorderColor.
                frame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
                frame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");

                var cellGrid = new Grid();
                cellGrid.Style = (Style)FindResource("CellGridStyle");
                cellGrid.BackgroundColor = Color.White;

                var outerStack = new StackLayout { VerticalOptions = LayoutOptions.Fill };
                var innerStack = new StackLayout { Orientation = StackOrientation.Vertical };

                var sectionHeader = new StackLayout();
                // The header row appears only for items whose DisplaySectionHeader is true.
                sectionHeader.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
                sectionHeader.Style = (Style)FindResource("QuestionHeaderStyle");

                var sectionHeaderLabel = new Label();
                sectionHeaderLabel.SetBinding(Label.TextProperty, "SectionHeader");
                sectionHeaderLabel.Style = (Style)FindResource("HeaderLabelStyle");
                sectionHeader.Children.Add(sectionHeaderLabel);
                innerStack.Children.Add(sectionHeader);

                var questionGrid = new Grid();
                questionGrid.Style = (Style)FindResource("NoPaddingCellGridStyle");
                // The star column takes whatever width the two auto-sized icon columns leave, so
                // long question text wraps instead of pushing the icons out.
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var questionLabel = new Label();
                Grid.SetColumn(questionLabel, 0);
                questionLabel.SetBinding(Label.TextProperty, "Question");
                questionLabel.FontAttributes = FontAttributes.Bold;
                questionGrid.Children.Add(questionLabel);

                var canvasButton = new ImageButton();
                Grid.SetColumn(canvasButton, 1);
                canvasButton.SetBinding(ImageButton.SourceProperty, "CanvasImageFile");
                canvasButton.Style = (Style)FindResource("ButtonIconStyle");
                // The cell's own BindingContext is the question item, so the command is reached
                // through the list view's BindingContext instead.
                canvasButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.GotoCanvasCommand", source: FindByName("MainListView")));
                canvasButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                questionGrid.Children.Add(canvasButton);

                var requiredButton = new ImageButton();
                Grid.SetColumn(requiredButton, 2);
                // The Incomplete flag is turned into an image source by the converter, and the
                // icon shows only for mandatory questions.
                requiredButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
                requiredButton.Style = (Style)FindResource("ButtonIconStyle");
                requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");
                questionGrid.Children.Add(requiredButton);

                innerStack.Children.Add(questionGrid);
                outerStack.Children.Add(innerStack);
                cellGrid.Children.Add(outerStack);
                frame.Content = cellGrid;
                cell.View = frame;
                return cell;
            }

            /// <summary>
            /// Searches the entries of parentValues in order, and the first resource dictionary
            /// containing the key wins. The application's resources are searched next, and null is
            /// returned when neither has the key.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var value in parentValues)
                    {
                        // Entries that are not VisualElements, or that have no resources, are
                        // skipped.
                        if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                            return resource;
                    }
                }

                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appResource))
                    return appResource;

                return null;
            }
        }
    }
}
