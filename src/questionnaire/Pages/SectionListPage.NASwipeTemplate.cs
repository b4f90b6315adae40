/*
 * Builds the swipe view for a list item: an "N/A" button inside two nested grids inside a stack
 * layout, each styled by a resource key. The button calls a command on the list view's view model
 * and passes the item the cell is bound to.
 */
using Xamarin.Forms;
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
    public partial class SectionListPage : BasePage<Questionnaire.Core.ViewModels.SectionListViewModel>
    {
        object LoadDataTemplate()
        {
            var stackLayout = new StackLayout
            {
                Style = FindStyle("SwipeStackLayoutStyle"),
            };
            var outerGrid = new Grid
            {
                Style = FindStyle("SwipeCellGridStyle"),
            };
            var innerGrid = new Grid
            {
                Style = FindStyle("SwipeCellGridStyle"),
            };
            var naButton = new Button
            {
                Text = "N/A",
                Style = FindStyle("SwipeButtonTextStyle"),
            };
            // The cell's own binding context is its item, so the source is the list view to reach
            // the page-level command.
            naButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ChangeNACommand", source: MainListView));
            // "." binds the whole item as the parameter.
            naButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            innerGrid.Children.Add(naButton);
            outerGrid.Children.Add(innerGrid);
            stackLayout.Children.Add(outerGrid);
            return stackLayout;
        }

        Style FindStyle(string key)
        {
            // Page resources take precedence; keys missing there are read from application
            // resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            return (Style)Application.Current.Resources[key];
        }
    }
}
