/*
 * Builds the list cell for a failed-reason row: a label bound to PredefinedFailedReason beside a
 * switch bound to Selected, in a two-column grid inside a frame, with styles looked up first in
 * the page's resources and then in the application's.
 */
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionSupplementPage : BasePage<QuestionSupplementViewModel>
    {
        private ViewCell CreateFailedReasonCell()
        {
            var reasonLabel = new Label
            {
                Style = FindPageStyle("ItemLabelBGStyle")
            };
            // The path resolves against the cell's BindingContext, so the bound item needs a
            // PredefinedFailedReason property.
            reasonLabel.SetBinding(Label.TextProperty, "PredefinedFailedReason");

            var labelLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(labelLayout, 0);
            labelLayout.Children.Add(reasonLabel);

            var selectedSwitch = new Switch();
            Grid.SetColumn(selectedSwitch, 1);
            // IsToggled binds two-way by default, so toggling writes back to Selected.
            selectedSwitch.SetBinding(Switch.IsToggledProperty, "Selected");
            selectedSwitch.OnColor = Color.Red;

            var cellGrid = new Grid
            {
                Style = FindPageStyle("CellGridStyle")
            };
            // The star column gives the label the remaining width, while the auto column fits the
            // switch.
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cellGrid.Children.Add(labelLayout);
            cellGrid.Children.Add(selectedSwitch);

            var itemFrame = new Frame
            {
                Style = FindPageStyle("ItemFrameStyle"),
                Content = cellGrid
            };

            var rootGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Fill
            };
            rootGrid.Children.Add(itemFrame);

            return new ViewCell
            {
                View = rootGrid
            };
        }

        private Style FindPageStyle(string key)
        {
            // A key found here but holding a non-Style yields null without falling through to the
            // application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;

            var appResources = Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out value))
                return value as Style;

            // Null leaves the Style unset rather than throwing.
            return null;
        }
    }
}
