/*
 * Builds list-row views in code for the page: a cell pairing a predefined comment label with a
 * selection switch, and Edit/Delete swipe layouts for the photo and PDF lists. The swipe buttons
 * bind their commands through the owning list view's BindingContext, the page model, and pass the
 * row item as the command parameter. LoadDataTemplate wraps the PDF layout in a factory so that
 * each row gets its own controls, whereas CreatePhotoSwipeTemplate returns a single finished view.
 * Every style goes through FindStyle, so a missing key leaves a control with no explicit style.
 */
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionSupplementPage
    {
        /// <summary>
        /// Builds the cell that shows a predefined comment with a switch to select it.
        /// </summary>
        private ViewCell CreatePredefinedCommentCell()
        {
            Label label_swipeCellContent_Label = new Label
            {
                Style = FindStyle("ItemLabelBGStyle")
            };

            // The path resolves against the cell's BindingContext, which the list view sets to the
            // row item.
            label_swipeCellContent_Label.SetBinding(Label.TextProperty, "PredefinedComment");

            Frame frame_Frame = new Frame { Style = FindStyle("ItemFrameStyle") };
            Grid grid_Grid = new Grid
            {
                Style = FindStyle("CellGridStyle"),
                ColumnDefinitions =
                {
                    new ColumnDefinition {
                        // "*" makes column 0 take all the width left after column 1, and "Auto"
                        // sizes column 1 to fit the switch.
                        Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")
                    },
                    new ColumnDefinition {
                        Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")
                    }
                }
            };

            StackLayout stackLayout_LabelBGGrid = new StackLayout
            {
                Children =
                    {
                        label_swipeCellContent_Label
                    }
            };
            // Start keeps the label pinned to the top of its column when wrapped text makes the
            // row taller than the switch.
            stackLayout_LabelBGGrid.SetValue(Grid.ColumnProperty, 0);
            stackLayout_LabelBGGrid.SetValue(StackLayout.VerticalOptionsProperty, LayoutOptions.Start);

            Switch switch_defaultCellGridSwitch = new Switch();
            switch_defaultCellGridSwitch.SetValue(Grid.ColumnProperty, 1);
            // Switch.IsToggled binds two-way by default, so toggling writes straight back to the
            // item's Selected value.
            switch_defaultCellGridSwitch.SetBinding(Switch.IsToggledProperty, "Selected");

            grid_Grid.Children.Add(stackLayout_LabelBGGrid);
            grid_Grid.Children.Add(switch_defaultCellGridSwitch);

            // The frame holds the grid as its single content, and the cell shows the frame.
            frame_Frame.SetValue(Frame.ContentProperty, grid_Grid);

            return new ViewCell { View = frame_Frame };
        }

        // Swipe template of the photo list: an Edit and a Delete button bound to the page model's photo commands.
        private View CreatePhotoSwipeTemplate()
        {
            var swipeLayout = new StackLayout
            {
                Style = FindStyle("SwipeStackLayoutStyle"),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center
            };

            var editCellGrid = new Grid { Style = FindStyle("SwipeCellGridStyle") };
            var editInnerGrid = new Grid { Style = FindStyle("SwipeCellGridStyle") };
            var editButton = new Button
            {
                Text = "Edit",
                Style = FindStyle("SwipeButtonTextStyle")
            };
            // The explicit source makes the path read the list view's own BindingContext rather
            // than the row item that the swipe content inherits.
            editButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.EditPhotoCommand", source: ImageListView1));
            // "." binds the whole row item, so the command receives the photo the row shows.
            editButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            editInnerGrid.Children.Add(editButton);
            editCellGrid.Children.Add(editInnerGrid);
            swipeLayout.Children.Add(editCellGrid);

            var deleteCellGrid = new Grid { Style = FindStyle("SwipeCellGridStyle") };
            var deleteInnerGrid = new Grid { Style = FindStyle("SwipeCellGridStyle") };
            var deleteButton = new Button
            {
                Text = "Delete",
                Style = FindStyle("SwipeButtonTextStyle"),
                BackgroundColor = Color.Red
            };
            // The binding follows the same route as Edit, reading DeletePhotoCommand from the list
            // view's context.
            deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeletePhotoCommand", source: ImageListView1));
            deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            deleteInnerGrid.Children.Add(deleteButton);
            deleteCellGrid.Children.Add(deleteInnerGrid);
            swipeLayout.Children.Add(deleteCellGrid);

            return swipeLayout;
        }

        /// <summary>
        /// Produces the PDF list's swipe template, with Edit and Delete bound to the PDF commands
        /// on PdfListView1's BindingContext.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            // The lambda runs each time the template is instantiated, so each row gets new
            // controls and no view is shared between rows.
            DataTemplate template = new DataTemplate(() =>
            {
                StackLayout stackLayout = new StackLayout()
            {
                Style = FindStyle("SwipeStackLayoutStyle"),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center
            };

                // Each button sits inside two nested grids, with the same nesting as the photo
                // template.
                Grid grid = new Grid()
                {
                    Style = FindStyle("SwipeCellGridStyle")
                };

                Grid editGrid = new Grid()
                {
                    Style = FindStyle("SwipeCellGridStyle")
                };

                Grid rightGrid = new Grid()
                {
                    Style = FindStyle("SwipeCellGridStyle")
                };

                Grid deleteGrid = new Grid()
                {
                    Style = FindStyle("SwipeCellGridStyle")
                };

                Button editButton = new Button()
                {
                    Text = "Edit",
                    Style = FindStyle("SwipeButtonTextStyle")
                };
                editButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.EditPdfCommand", source: PdfListView1));
                editButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                Button deleteButton = new Button()
                {
                    Text = "Delete",
                    Style = FindStyle("SwipeButtonTextStyle"),
                    BackgroundColor = Color.Red
                };
                // The parameter binding below passes the row item, so the command receives the PDF
                // to delete.
                deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeletePdfCommand", source: PdfListView1));
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                editGrid.Children.Add(editButton);
                grid.Children.Add(editGrid);
                stackLayout.Children.Add(grid);

                deleteGrid.Children.Add(deleteButton);
                rightGrid.Children.Add(deleteGrid);
                stackLayout.Children.Add(rightGrid);
                
                return stackLayout;
            });
            // The template holds only the factory, so no views are created until a list
            // instantiates it.
            return template;
        }

        /// <summary>
        /// Looks up a style by key in the page resources, then in the application resources.
        /// </summary>
        private Style FindStyle(string key)
        {
            // Page resources are searched first, so a page key overrides an application key with
            // the same name. If the entry exists but is not a Style, the cast yields null and the
            // application resources are not searched.
            if (Resources.TryGetValue(key, out var value))
                return value as Style;

            // The null check stops the lookup when no Application instance exists.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;

            // A null result leaves the caller's Style unset.
            return null;
        }
    }
}
