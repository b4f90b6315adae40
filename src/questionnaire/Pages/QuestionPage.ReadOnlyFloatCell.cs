/*
 * Builds the list-cell template for a question whose numeric answer is only displayed. Each cell
 * stacks an optional section header above a framed body that shows the question text, its float
 * value and its unit of measure. Every label, colour, padding and visibility setting is bound by
 * path to the item the cell is showing, so the cell holds no state of its own.
 */
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        private DataTemplate LoadDataTemplate()
        {
            // The factory runs once for each cell the list creates, so every cell gets its own
            // control tree. The bindings name no Source, so they resolve against the cell's
            // BindingContext, which is the list item.
            return new DataTemplate(() => {
                var grid = new Grid
                {
                    Style = Application.Current.Resources["CellGridStyle"] as Style,
                    BackgroundColor = Color.White
                }; // to create the grid (initialize)

                var innerGrid = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = 0
                };

                var headerGrid = new Grid
                {
                    Style = Application.Current.Resources["QuestionHeaderStyle"] as Style
                };
                // The header row is shown only when the item asks for it. Its background comes
                // from SectionNA passed through the converter resource.
                headerGrid.SetBinding(IsVisibleProperty,new Binding { Path = "DisplaySectionHeader" });
                headerGrid.SetBinding(BackgroundColorProperty, new Binding { Converter = Application.Current.Resources["SectionNABGColorConverter"] as IValueConverter, Path = "SectionNA" });
                // The star column takes whatever width the two Auto columns leave. Only column 0
                // gets a child here, so the Auto columns size to zero.
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                var headerLabel = new Label
                {
                    Style = Application.Current.Resources["HeaderLabelStyle"] as Style,
                    BackgroundColor = Color.Transparent
                };

                // The 3-unit top padding is applied after the style, so it overrides any padding
                // the style sets.
                headerLabel.Padding = new Thickness(0, 3, 0, 0);
                Grid.SetColumn(headerLabel, 0);
                headerLabel.SetBinding(Label.TextProperty, new Binding { Path = "SectionHeader" });

                headerGrid.Children.Add(headerLabel);
                innerGrid.Children.Add(headerGrid);
                var itemFrame = new Frame
                {
                    Style = Application.Current.Resources["ItemFrameStyle"] as Style
                };
                // The frame's padding and background are both bound, and the white item layout
                // covers everything inside that padding. For example, a FrameBorderWidth of 2
                // leaves a 2-unit band of FrameBorderColor around the body, which acts as a
                // border.
                itemFrame.SetBinding(Layout.PaddingProperty, new Binding { Path = "FrameBorderWidth" });
                itemFrame.SetBinding(BackgroundColorProperty, new Binding { Path = "FrameBorderColor" });
                // ShowSection hides only the framed body. The header above it keeps its own
                // visibility binding.
                itemFrame.SetBinding(IsVisibleProperty, new Binding() { Path = "ShowSection" });

                var itemLayout = new StackLayout
                {
                    Margin = 0,
                    Padding = 0,
                    BackgroundColor = Color.White
                };
                var questionGrid = new Grid
                {
                    Padding = 0,
                    Margin = 0
                };
                Grid.SetColumn(questionGrid, 0);

                // Columns 0 and 1 stay empty, so the text in column 2 starts 38 units (30 + 8)
                // from the frame's inner edge.
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30") });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("8") });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });

                var itemLayout2 = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };
                Grid.SetColumn(itemLayout2, 2);
                var questionLabel = new Label
                {
                    Style = Application.Current.Resources["LabelWithThemeStyle"] as Style
                };
                questionLabel.SetBinding(Label.TextProperty, new Binding { Path = "Question" });
                itemLayout2.Children.Add(questionLabel);

                var floatLabel = new Label
                {
                    Style = Application.Current.Resources["LabelWithThemeStyle"] as Style,
                    Margin = new Thickness(30, 0, 0, 0)
                };
                floatLabel.SetBinding(Label.TextProperty, new Binding { Path = "FloatValue" });

                itemLayout2.Children.Add(floatLabel);


                var labelUOM = new Label
                {
                    Style = Application.Current.Resources["LabelWithThemeStyle"] as Style
                };
                labelUOM.SetBinding(Label.TextProperty, new Binding { Path = "UnitOfMeasure" });
                itemLayout2.Children.Add(labelUOM);

                questionGrid.Children.Add(itemLayout2);

                itemLayout.Children.Add(questionGrid);

                itemFrame.Content = itemLayout;
                innerGrid.Children.Add(itemFrame);
                grid.Children.Add(innerGrid);

                // The root grid becomes the ViewCell's view, and the ViewCell is the object the
                // list displays for each item.
                return new ViewCell
                {
                    View = grid
                };
            });
        }
    }
}
