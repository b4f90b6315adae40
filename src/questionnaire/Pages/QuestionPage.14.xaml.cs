using System;
using Questionnaire.Core.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public QuestionPage() : base("Questions")
        {
            InitializeComponent();
        }

        private void Question_SwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            if (e.SwipeOffset == 240 || e.SwipeOffset == -240)
            {
                ViewModel.CanSwipe = false;
            }
        }

        private void Question_ItemSwiping(object sender, Syncfusion.ListView.XForms.ItemSwipingEventArgs e)
        {
        }

        private void QuestionDetailPage_Appearing(object sender, EventArgs e)
        {
            ViewModel.CanSwipe = true;
            ViewModel.OnAppearing();
        }

        private void DPISIAQuestion_ScrollStateChanged(object sender, Syncfusion.ListView.XForms.ScrollStateChangedEventArgs e)
        {
            switch (e.ScrollState)
            {
                case ScrollStatusType.Dragging:
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await ViewModel.AddImageBySwiping();
                    });
                    break;
            }
        }

        /// <summary>
        /// swipe template of the question list: remove note/photo and quick accept
        /// </summary>
        private DataTemplate CreateSwipeTemplate()
        {
            return new DataTemplate(() =>
            {
                var swipeLayout = new StackLayout
                {
                    Style = FindStyle("SwipeStackLayoutStyle"),
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center
                };

                swipeLayout.Children.Add(CreateSwipeAction("Remove Note/Photo", Color.Red, "BindingContext.RemoveCommentAndPhotoCommand"));
                swipeLayout.Children.Add(CreateSwipeAction("Q/A", Color.Green, "BindingContext.QuickAcceptCommand"));

                return swipeLayout;
            });
        }

        private View CreateSwipeAction(string text, Color textColor, string commandPath)
        {
            var actionButton = new Button
            {
                Text = text,
                Style = FindStyle("SwipeButtonTextStyle"),
                TextColor = textColor
            };
            actionButton.SetBinding(Button.CommandProperty, new Binding(commandPath, source: MainListView));
            actionButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

            var innerGrid = new Grid
            {
                Style = FindStyle("SwipeCellGridStyle"),
                BackgroundColor = Color.LightGray
            };
            innerGrid.Children.Add(actionButton);

            var outerGrid = new Grid
            {
                Style = FindStyle("SwipeCellGridStyle")
            };
            outerGrid.Children.Add(innerGrid);

            return outerGrid;
        }

        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }

            return null;
        }
    }
}
