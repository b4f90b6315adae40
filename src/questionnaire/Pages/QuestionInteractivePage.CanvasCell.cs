/*
 * Builds in code the row template for the page's question list. Each row shows a section header
 * strip with a title, an N/A toggle image and an edit button, above a framed question line with a
 * canvas image button and a required-field icon. Display values bind to the row's own item.
 * Commands bind to the BindingContext of the element named "MainListView", so taps reach
 * page-level view-model commands with the row item as parameter. Every style and converter key
 * read from Resources here must be present in the page's resources.
 */
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
        /// <summary>
        /// Returns a template whose factory builds a fresh, unshared view tree each time the list
        /// asks it for a cell.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
             return new DataTemplate(() =>
            {
                 Grid headerGrid = new Grid
                 {
                     Style = (Style)Resources["CellGridStyle"],
                     BackgroundColor = Color.White
                 };

                 StackLayout sl1 = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0)
                };

                Grid gridHeader = new Grid
                {
                    Style = (Style)Resources["QuestionHeaderStyle"]
                };

                // DisplaySectionHeader decides per item whether the header strip shows, and
                // SectionNA picks its background through the converter.
                gridHeader.SetBinding(Grid.IsVisibleProperty, new Binding("DisplaySectionHeader"));
                gridHeader.SetBinding(Grid.BackgroundColorProperty, new Binding("SectionNA", converter: (IValueConverter)Resources["SectionNABGColorConverter"]));

                // The title column takes the remaining width, and the two button columns that
                // follow size to their icons.
                gridHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                gridHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                gridHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

                var lblSectionHeader = new Label() { Style = (Style)Resources["HeaderLabelStyle"], BackgroundColor = Color.Transparent, Padding = new Thickness(0,3,0,0) };
                Grid.SetColumn(lblSectionHeader, 0);
                lblSectionHeader.SetBinding(Label.TextProperty, new Binding("SectionHeader"));

                TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                // The cell's BindingContext is the list item, so the command path starts at the
                // list view's BindingContext to reach the page view model. The "." parameter
                // binding then hands the tapped item to the command.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SectionLabelCommand",
                    source: this.FindByName<Element>("MainListView")));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                lblSectionHeader.GestureRecognizers.Add( tapGesture );

                gridHeader.Children.Add(lblSectionHeader);

                // The image comes from SectionNA through NAImageConverter, and a tap runs
                // ChangeSectionNACommand for this item.
                ImageButton btnAdd = new ImageButton { Style = (Style)Resources["ButtonIconStyle"] };
                Grid.SetColumn(btnAdd, 1);
                btnAdd.SetBinding(ImageButton.SourceProperty, new Binding("SectionNA", converter: (IValueConverter)Resources["NAImageConverter"]));
                btnAdd.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ChangeSectionNACommand",
                    source: this.FindByName<Element>("MainListView")));
                btnAdd.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                gridHeader.Children.Add(btnAdd);

                // The edit icon is fixed rather than bound, so only its command depends on the
                // item.
                ImageButton btnEdit = new ImageButton
                {
                    Style = (Style)Resources["ButtonIconStyle"],
                    Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("edit.png")
                };
                Grid.SetColumn(btnEdit, 2);
                btnEdit.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.EditSectionCommand", source: this.FindByName<Element>("MainListView")));
                btnEdit.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                gridHeader.Children.Add(btnEdit);

                sl1.Children.Add(gridHeader);

                Frame frame = new Frame
                {
                    Style = (Style)Resources["ItemFrameStyle"]
                };
                // The whole framed question area is hidden when ShowSection is false, while the
                // header above stays under its own visibility binding.
                frame.SetBinding(Frame.IsVisibleProperty, new Binding("ShowSection"));

                StackLayout sl2 = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.White
                };

                Grid grid = new Grid();

                Grid.SetColumn(grid, 0);
                grid.Padding = new Thickness(0);
                grid.Margin = new Thickness(0);
                // Columns 0 and 1 get no children, so the 30 and 8 unit widths act as a 38 unit
                // left indent before the question text in column 2. Columns 3 and 4 hold the two
                // icons.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30") });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("8") });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

                var lblQuestion = new Label()
                {
                    Style = (Style)Resources["LabelWithThemeStyle"]
                };
                Grid.SetColumn(lblQuestion, 2);
                lblQuestion.SetBinding(Label.TextProperty, new Binding("Question"));
                grid.Children.Add(lblQuestion);

                ImageButton btnStatus = new ImageButton()
                {
                    Style = (Style)Resources["ButtonIconStyle"]
                };
                Grid.SetColumn(btnStatus, 3);
                // CanvasImageFile supplies the image directly with no converter, and a tap passes
                // the item to GotoCanvasViewCommand.
                btnStatus.SetBinding(ImageButton.SourceProperty, new Binding("CanvasImageFile"));

                btnStatus.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoCanvasViewCommand", source: this.FindByName<Element>("MainListView")));
                btnStatus.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                grid.Children.Add(btnStatus);

                ImageButton btnMandatory = new ImageButton()
                {
                    Style = (Style)Resources["ButtonIconStyle"]
                };
                Grid.SetColumn(btnMandatory, 4);
                // The icon reflects Incomplete through RequiredControlIconConverter and shows only
                // for items with Mandatory true. No command is bound, so it is display only.
                btnMandatory.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)Resources["RequiredControlIconConverter"]));
                btnMandatory.SetBinding(ImageButton.IsVisibleProperty, new Binding("Mandatory"));
                grid.Children.Add(btnMandatory);

                sl2.Children.Add(grid);
                frame.Content = sl2;
                sl1.Children.Add(frame);
                // The finished nesting is headerGrid holding sl1, which stacks gridHeader above
                // the frame that wraps sl2 and the question grid.
                headerGrid.Children.Add(sl1);


                // The root grid is wrapped in a ViewCell, the cell type the template's factory
                // hands back to the list.
                return new ViewCell() { View = headerGrid };                
            });
        }
    }
}
