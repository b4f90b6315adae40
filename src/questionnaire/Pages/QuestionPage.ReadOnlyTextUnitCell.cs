/*
 * Builds the list-cell template for a read-only question: an optional section header row above a
 * framed row that shows the question text, its text answer and its unit of measure. The template's
 * factory runs each time a cell is created from it. Each run resolves styles and a converter from
 * the page's resources and binds every label and container to TemplateModel properties. The header
 * row and the framed row get their visibility from separate bound flags, so either can be hidden
 * on its own.
 */
using Newtonsoft.Json;
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Models;
using Questionnaire.Core.ViewModels;
using Service;
using SkiaSharp;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        /// <summary>
        /// Returns a DataTemplate instead of a view so that each list item gets its own cell. The
        /// resource lookups inside the lambda run every time a cell is built, so the named keys
        /// must be in Resources by then; the dictionary indexer throws for a missing key.
        /// </summary>
        public DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                #region Style
                // Style for Cell
                var cellStyle = (Style) Resources["CellGridStyle"];
                var questionHeaderStyle = (Style) Resources["QuestionHeaderStyle"];
                // This converter turns the bound SectionNA value into the header row's background
                // color.
                var sectionBGConverter = (IValueConverter) Resources["SectionNABGColorConverter"];
                #endregion

                #region Controls
                var HeaderLabel = new Label()
                {
                    Style = (Style)Resources["HeaderLabelStyle"],
                };
                // The label sits in the header grid's star column and takes the free width. The
                // two Auto columns hold no children, so they measure to zero width.
                HeaderLabel.SetValue(Grid.ColumnProperty, 0);
                HeaderLabel.SetBinding(Label.TextProperty, nameof(TemplateModel.SectionHeader));
                HeaderLabel.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
                HeaderLabel.SetValue(Label.PaddingProperty, new Thickness(0, 3, 0, 0));

                var headerGrid = new Grid()
                {
                    Style = questionHeaderStyle
                };
                headerGrid.SetBinding(IsVisibleProperty, nameof(TemplateModel.DisplaySectionHeader));
                // The background is set through the converter rather than a fixed color, so it
                // follows SectionNA for each item.
                headerGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(TemplateModel.SectionNA), converter: sectionBGConverter));
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")
                });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")
                });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")
                });
                headerGrid.Children.Add(HeaderLabel);

                var questionLabel = new Label
                {
                    Style = (Style)Resources["LabelWithThemeStyle"],
                };
                questionLabel.SetBinding(Label.TextProperty, nameof(TemplateModel.Question));

                // The 30-unit left margin separates the answer from the question text within the
                // same horizontal row.
                var textValueLabel = new Label
                {
                    Style = (Style)Resources["LabelWithThemeStyle"],
                    Margin = new Thickness(30, 0, 0, 0)
                };
                textValueLabel.SetBinding(Label.TextProperty, nameof(TemplateModel.TextValue));

                var unitOfMeasureLabel = new Label
                {
                    Style = (Style)Resources["LabelWithThemeStyle"],
                };
                unitOfMeasureLabel.SetBinding(Label.TextProperty, nameof(TemplateModel.UnitOfMeasure));

                var questionLayout = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                };
                // Column 2 is the star column of questionGrid. The fixed columns 0 and 1 stay
                // empty, so the text row starts 30 + 8 = 38 units from the left edge.
                questionLayout.SetValue(Grid.ColumnProperty, 2);
                questionLayout.Children.Add(questionLabel);
                questionLayout.Children.Add(textValueLabel);
                questionLayout.Children.Add(unitOfMeasureLabel);

                var questionGrid = new Grid();
                questionGrid.SetValue(Grid.ColumnProperty, 0);
                questionGrid.SetValue(Layout.PaddingProperty, new Thickness(0));
                questionGrid.SetValue(View.MarginProperty, new Thickness(0));
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30")
                });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("8")
                });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")
                });
                questionGrid.Children.Add(questionLayout);

                // The white content fills the frame's inside area. Only the frame's padding shows
                // around it.
                var frameContent = new StackLayout()
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.White
                };
                frameContent.Children.Add(questionGrid);

                var itemFrame = new Frame()
                {
                    Style = (Style)Resources["ItemFrameStyle"]
                };
                // The padding comes from FrameBorderWidth and the frame background from
                // FrameBorderColor. Around the white content, that padding shows as a colored
                // border of the bound width.
                itemFrame.SetBinding(Layout.PaddingProperty, nameof(TemplateModel.FrameBorderWidth));
                itemFrame.SetBinding(VisualElement.BackgroundColorProperty, nameof(TemplateModel.FrameBorderColor));
                // ShowSection hides only the framed question row. The header row is still governed
                // by DisplaySectionHeader.
                itemFrame.SetBinding(IsVisibleProperty, nameof(TemplateModel.ShowSection));
                itemFrame.SetValue(ContentView.ContentProperty, frameContent);

                var cellLayout = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0),
                };
                cellLayout.Children.Add(headerGrid);
                cellLayout.Children.Add(itemFrame);

                var cellGrid = new Grid
                {
                    Style = cellStyle
                };
                cellGrid.SetValue(VisualElement.BackgroundColorProperty, Color.White);
                cellGrid.Children.Add(cellLayout);
                #endregion

                // The grid is wrapped in a ViewCell because the list expects cells, not bare
                // views.
                return new ViewCell
                {
                    View = cellGrid
                };
            });
        }
    }
}
