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

            label_swipeCellContent_Label.SetBinding(Label.TextProperty, "PredefinedComment");

            Frame frame_Frame = new Frame { Style = FindStyle("ItemFrameStyle") };
            Grid grid_Grid = new Grid
            {
                Style = FindStyle("CellGridStyle"),
                ColumnDefinitions =
                {
                    new ColumnDefinition {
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
            stackLayout_LabelBGGrid.SetValue(Grid.ColumnProperty, 0);
            stackLayout_LabelBGGrid.SetValue(StackLayout.VerticalOptionsProperty, LayoutOptions.Start);

            Switch switch_defaultCellGridSwitch = new Switch();
            switch_defaultCellGridSwitch.SetValue(Grid.ColumnProperty, 1);
            switch_defaultCellGridSwitch.SetBinding(Switch.IsToggledProperty, "Selected");

            grid_Grid.Children.Add(stackLayout_LabelBGGrid);
            grid_Grid.Children.Add(switch_defaultCellGridSwitch);

            frame_Frame.SetValue(Frame.ContentProperty, grid_Grid);

            return new ViewCell { View = frame_Frame };
        }

        /// <summary>
        /// Looks up a style by key in the page resources, then in the application resources.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value as Style;

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;

            return null;
        }
    }
}
