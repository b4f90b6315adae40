/*
 * Builds in code the view for one row of the section list. The row is a stack layout holding a
 * styled frame, and the frame's grid shows the section name followed by the total, complete,
 * incomplete and error counts, separated by bar labels. Bindings resolve against each row's
 * binding context, and the counts are read through its SectionItem property. LoadDataTemplate
 * assembles the tree, and CreateItemLabel supplies each styled label already placed in its grid
 * column.
 */
using Couchbase.Lite;
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms.Control;
using Questionnaire.Core.Utility;

namespace Questionnaire.Core.Pages
{
    public partial class SectionListPage : BasePage<SectionListViewModel>
    {
        private sealed partial class SectionItemTemplate
        {
            /// <summary>
            /// Creates a new set of controls on every call, so no view is shared between rows; the
            /// root layout is returned typed as object.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var itemLayout = new StackLayout();

                var itemFrame = new Frame();
                itemFrame.SetDynamicResource(VisualElement.StyleProperty, "ItemFrameStyle");
                // TwoWay means a color set on the frame is also written back to
                // SectionItem.BackgroundColor, not only read from it.
                itemFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SectionItem.BackgroundColor", BindingMode.TwoWay));
                // Visibility comes from the row context itself rather than from SectionItem, and
                // hiding the frame hides the whole row's content.
                itemFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible"));

                // Column 0 takes the remaining width (Star), the counts sit in fixed 30-unit
                // columns 1, 3, 5 and 7, and the separators use Auto columns 2, 4 and 6, so counts
                // line up across rows however long the names are.
                var countsGrid = new Grid();
                countsGrid.SetDynamicResource(VisualElement.StyleProperty, "NoPaddingCellGridStyle");
                countsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                countsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                countsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                countsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                countsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                countsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                countsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                countsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

                var nameLabel = CreateItemLabel(0);
                nameLabel.SetBinding(Label.TextProperty, new Binding("SectionNameAndSuffix"));
                // Colors set locally take precedence over any TextColor in ItemLabelStyle, so each
                // count keeps its own color; the separators set none and take the style's color.
                nameLabel.TextColor = Color.Black;
                countsGrid.Children.Add(nameLabel);

                var totalLabel = CreateItemLabel(1);
                totalLabel.SetBinding(Label.TextProperty, new Binding("SectionItem.TotalCount"));
                totalLabel.TextColor = Color.Black;
                totalLabel.HorizontalTextAlignment = TextAlignment.Center;
                countsGrid.Children.Add(totalLabel);

                var firstSeparator = CreateItemLabel(2);
                firstSeparator.Text = "|";
                countsGrid.Children.Add(firstSeparator);

                var completeLabel = CreateItemLabel(3);
                completeLabel.SetBinding(Label.TextProperty, new Binding("SectionItem.CompleteCount"));
                completeLabel.TextColor = Color.Green;
                completeLabel.HorizontalTextAlignment = TextAlignment.Center;
                countsGrid.Children.Add(completeLabel);

                var secondSeparator = CreateItemLabel(4);
                secondSeparator.Text = "|";
                countsGrid.Children.Add(secondSeparator);

                var incompleteLabel = CreateItemLabel(5);
                incompleteLabel.SetBinding(Label.TextProperty, new Binding("SectionItem.IncompleteCount"));
                incompleteLabel.TextColor = Color.Orange;
                incompleteLabel.HorizontalTextAlignment = TextAlignment.Center;
                countsGrid.Children.Add(incompleteLabel);

                var thirdSeparator = CreateItemLabel(6);
                thirdSeparator.Text = "|";
                countsGrid.Children.Add(thirdSeparator);

                var errorLabel = CreateItemLabel(7);
                errorLabel.SetBinding(Label.TextProperty, new Binding("SectionItem.ErrorCount"));
                errorLabel.TextColor = Color.Red;
                errorLabel.HorizontalTextAlignment = TextAlignment.Center;
                countsGrid.Children.Add(errorLabel);

                itemFrame.Content = countsGrid;
                itemLayout.Children.Add(itemFrame);

                return itemLayout;
            }

            /// <summary>
            /// Sets the column as an attached property so the caller only adds the label to the
            /// grid. The style is a dynamic resource, looked up by key and reapplied if that
            /// resource is replaced.
            /// </summary>
            private static Label CreateItemLabel(int column)
            {
                var label = new Label();
                Grid.SetColumn(label, column);
                label.SetDynamicResource(VisualElement.StyleProperty, "ItemLabelStyle");
                return label;
            }
        }
    }
}
