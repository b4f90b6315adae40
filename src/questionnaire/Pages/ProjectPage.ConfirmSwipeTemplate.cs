/*
 * Builds the view shown when an item row is swiped: a styled stack layout holding nested grids
 * around one Confirm button. The button's command comes from the list view's binding context, and
 * the swiped row's item is passed to it.
 */
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class ProjectPage
    {
        /// <summary>
        /// Helper function for swiping action on each item row
        /// </summary>
        private View GetSwipeStackLayoutTemplate()
        {
            var customSwipe = new StackLayout();
            // If the resource is not a Style, the cast yields null.
            customSwipe.Style = this.Resources["SwipeStackLayoutStyle"] as Style;

            //parent container
            var grid = new Grid();
            grid.Style = this.Resources["SwipeCellGridStyle"] as Style;
            //open container
            var grid2 = new Grid();
            grid2.Style = this.Resources["SwipeCellGridStyle"] as Style;

            var label2 =
                new Button()
                {
                    Text = "Confirm",
                    Style = this.Resources["SwipeButtonTextStyle"] as Style,
                };
            // Using MainListView as the source finds the command on the list's context rather than
            // the row item.
            label2.SetBinding(Button.CommandProperty, new Binding("BindingContext.ConfirmActionCommand", source: MainListView));
            // The "." path passes the row's own item as the command parameter.
            label2.SetBinding(Button.CommandParameterProperty, new Binding("."));

            grid2.Children.Add(label2);
            grid.Children.Add(grid2);
            customSwipe.Children.Add(grid);

            return customSwipe;
        }
    }
}
