/*
 * Wires the question page's list events to the view model: a swipe ending at offset 240 or -240
 * turns CanSwipe off, appearing turns it back on, and dragging adds an image.
 */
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
            // Only an exact offset of 240 or -240 disables swiping; any other end offset leaves
            // CanSwipe unchanged.
            if (e.SwipeOffset == 240 || e.SwipeOffset == -240)
            {
                ViewModel.CanSwipe = false;
            }
        }

        private void QuestionDetailPage_Appearing(object sender, EventArgs e)
        {
            // Set before OnAppearing, so swiping disabled earlier is allowed again each time the
            // page appears.
            ViewModel.CanSwipe = true;
            ViewModel.OnAppearing();
        }

        private void DPISIAQuestion_ScrollStateChanged(object sender, Syncfusion.ListView.XForms.ScrollStateChangedEventArgs e)
        {
            switch (e.ScrollState)
            {
                case ScrollStatusType.Dragging:
                    // Only the Dragging state starts AddImageBySwiping, on the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await ViewModel.AddImageBySwiping();
                    });
                    break;
            }
        }
    }
}
