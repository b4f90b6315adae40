/*
 * Builds the input row for a timestamp question: a text entry for the value, a drop-down icon
 * button and a "Set Time" button, placed side by side in a one-row grid. The entry's text is
 * two-way bound to EditorText. Each command is resolved through the MainListView's own
 * BindingContext rather than the row's. The parent grid's BindingContext is passed as the command
 * parameter, so the page-level handlers know which question row raised the event.
 */
using Xamarin.Forms;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
        /// <summary>
        /// Set up the timestamp control for timestamp question template
        /// </summary>
        StackLayout CreateTimestampControl(Xamarin.Forms.Grid parent)
        {
            // The grid is wrapped in a StackLayout so callers receive the StackLayout type this
            // method declares.
            var stackLayout = new StackLayout();

            var timestampLayout = new Xamarin.Forms.Grid()
            {
                BackgroundColor = Xamarin.Forms.Color.White,
                Padding = 0,
                Style = Xamarin.Forms.Application.Current.Resources["NoPaddingCellGridStyle"] as Xamarin.Forms.Style

            };

            // The star column makes the entry take all width left after the two auto-sized button
            // columns, for example a 400-wide row minus 36 and 100 for the buttons.
            timestampLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = Xamarin.Forms.GridLength.Star});
            timestampLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = Xamarin.Forms.GridLength.Auto});
            timestampLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = Xamarin.Forms.GridLength.Auto});
            #region timestamp column
            var entryLayout = new StackLayout()
            {
                BackgroundColor = Xamarin.Forms.Color.White,
            };

            // A light-gray layout with padding 1 around a white child shows as a one-unit gray
            // border around the entry.
            var outterLayout = new StackLayout()
            {
                BackgroundColor = Xamarin.Forms.Color.LightGray,
                Padding = 1
            };

            var timestamp = new CustomEntry()
            {
                MaxLength = 1000,
                IsEnabled = true
            };

            // This binding has no explicit source, so EditorText is resolved against whatever
            // binding context the entry inherits.
            timestamp.SetBinding(Xamarin.Forms.Entry.TextProperty, new Xamarin.Forms.Binding("EditorText", mode: Xamarin.Forms.BindingMode.TwoWay));
            timestamp.TextColor = Xamarin.Forms.Color.Black;

            var unfocusedBehavior = new EventToCommandBehavior()
            {
                EventName = "Unfocused",
                UseInputParameter = true
            };

            // The path is rooted at MainListView, so the command comes from the list's context,
            // not from the row item.
            unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Xamarin.Forms.Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));

            // A binding with a Source and no path yields the source object itself. It captures
            // parent.BindingContext at this moment, so the parameter is null if the parent has no
            // context yet.
            unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Xamarin.Forms.Binding() { Source = parent.BindingContext });

            timestamp.Behaviors.Add(unfocusedBehavior);


            outterLayout.Children.Add(timestamp);
            entryLayout.Children.Add(outterLayout);
            #endregion
            #region button column
            var dropDownButtonLayout = new StackLayout()
            {
                BackgroundColor = Xamarin.Forms.Color.White,
            };
            var dropDownOutterLayout = new StackLayout()
            {
                BackgroundColor = Xamarin.Forms.Color.LightGray,
                Padding = 1
            };


            var dropDownButton = new Xamarin.Forms.ImageButton()
            {

                Style = Xamarin.Forms.Application.Current.Resources["ButtonIconStyle"] as Xamarin.Forms.Style,
                BackgroundColor = Xamarin.Forms.Color.White,
                HeightRequest = 34,
                WidthRequest = 36
            };

            dropDownButton.Source = ImageSource.FromFile("dropdown.png");
            
            // The drop-down button and the set-time button below follow the same pattern: a
            // list-level command plus the row's context as parameter.
            dropDownButton.SetBinding(Xamarin.Forms.ImageButton.CommandProperty, new Xamarin.Forms.Binding("BindingContext.ShowTimestampCommand", source: MainListView));

            dropDownButton.SetBinding(Xamarin.Forms.ImageButton.CommandParameterProperty, new Xamarin.Forms.Binding { Source = parent.BindingContext });
           
            dropDownOutterLayout.Children.Add(dropDownButton);
            dropDownButtonLayout.Children.Add(dropDownOutterLayout);
            #endregion

            #region set time button
            var setTimeButton = new Xamarin.Forms.Button()
            {
                Text = "Set Time",
                HeightRequest = 34, 
                WidthRequest = 100,
                FontSize = 14
            };

            setTimeButton.SetBinding(Xamarin.Forms.Button.CommandProperty, new Xamarin.Forms.Binding("BindingContext.SetTimeCommand", source: MainListView));

            setTimeButton.SetBinding(Xamarin.Forms.Button.CommandParameterProperty, new Xamarin.Forms.Binding { Source = parent.BindingContext });

            #endregion

            // Each child's column index matches its column definition: entry in the star column,
            // then the two buttons.
            timestampLayout.Children.Add(entryLayout, 0, 0);
            timestampLayout.Children.Add(dropDownButtonLayout, 1, 0);
            timestampLayout.Children.Add(setTimeButton, 2, 0);

            stackLayout.Children.Add(timestampLayout);
            return stackLayout;
        }
    }
}
