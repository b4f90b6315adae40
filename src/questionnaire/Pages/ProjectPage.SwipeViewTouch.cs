/*
 * Handles swipe and tap gestures on the project list rows and connects page actions to the view
 * model. The constructor builds the XAML and hands the back-button and close-page handlers to the
 * view model as commands. While a row is swiped, the page sets its pan flags and either runs
 * OperationSwipe or restores the row's default layout. On touch-up, the project is selected only
 * if no operation swipe has set hasOperationPanned.
 */
namespace Questionnaire.Core.Pages
{
    using Questionnaire.Core.ViewModels;
    using Questionnaire.Core.Models;
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Syncfusion.XForms.ProgressBar;
    using Syncfusion.ListView.XForms;
    using Plugin.Permissions;
    using Plugin.Permissions.Abstractions;
    using Acr.UserDialogs;
    using Dropbox.Api;
    using static Questionnaire.Core.Models.DropboxExportHelper;
    using System.Linq.Expressions;
    using Newtonsoft.Json;
    using Questionnaire.Core.Interfaces;
    using System.Linq.Dynamic.Core;
    using Questionnaire.Core.Services;
    using System.Net.Http;
    using Newtonsoft.Json.Linq;
    using Twilio.Models;
    using Questionnaire.Core.CustomControls;
    using Text = Twilio.TwiML.Voice.Text;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectPage : BasePage<ProjectViewModel>
    {
        public ProjectPage()
        {
            InitializeComponent();
            // These commands are set on the view model so that its bindings call these page
            // handlers.
            BindingContext.InspectionPageBackButtonCommand = new Xamarin.Forms.Command(InspectionPageBackButton_Clicked);
            BindingContext.ClosePageCommand = new Xamarin.Forms.Command(ClosePage);
        }

        #region SwipeView Touch
        /// <summary>
        /// The flags let the touch handlers tell a tap from a swipe: Swiping sets them, and TouchUp
        /// reads hasOperationPanned.
        /// </summary>
        private double galSwipeStartX;
        private double swipeStartX;
        private double OperationStartX;
        private bool hasPanned;
        private bool hasGallPanned;
        private bool hasOperationPanned;

        void ListOperationView_TouchDown(System.Object sender, Syncfusion.ListView.XForms.TouchEventArgs e)
        {
        }

        void ListOperationView_TouchUp(System.Object sender, Syncfusion.ListView.XForms.TouchEventArgs e)
        {
            hasPanned=false;
            // The touch event args go to the view model as the command parameter.
            if(!hasOperationPanned)
                BindingContext.SelectProjectCommand.Execute(e);
        }

        void OperationSwipeView_Swiping(object sender, SwipingEventArgs e)
        {
            var frame = sender as SwipeView;
            var swipeStackLayout = GetTemplateChild(frame, "OperationSwipeStackLayout") as StackLayout;
            if (swipeStackLayout != null)
            {
                var swipedItem = frame.BindingContext as ProjectModel;

                if(swipedItem != null)
                {
                    // The row being swiped has ShouldSwipe cleared on its bound ProjectModel.
                    swipedItem.ShouldSwipe = false;
                }
                // The offset must match exactly. For example, with a RightItemViewSize of 100,
                // OperationSwipe runs only at an offset of 90. Any other offset resets the row's
                // style, orientation and vertical alignment.
                if (frame.SwipeOffset+10 == frame.RightItemViewSize)
                {
                    OperationSwipe(swipeStackLayout, e);
                }
                else
                {
                    swipeStackLayout.Style = this.Resources["SwipeStackLayoutStyle"] as Style;
                    swipeStackLayout.Orientation = StackOrientation.Horizontal;
                    swipeStackLayout.VerticalOptions = LayoutOptions.Center;
                }
            }
            hasPanned = true;
            hasOperationPanned = true;
        }
        static Element GetTemplateChild(Xamarin.Forms.View root, string childId)
        {
            // The child is found by its AutomationId, not by its name. The result is null if root
            // is not an IElementController.
            return (root is IElementController) ? root.GetChildElements(null).GetElementByAutomationId(childId) : null;
        }
        #endregion

        #region Cancel Swipe Template
        /// <summary>
        /// Page resources are checked before application resources. The result is null if neither
        /// has the key or the value is not a Style.
        /// </summary>
        Style FindStyle(string key)
        {
            object value;
            if (Resources.TryGetValue(key, out value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
        #endregion
    }
}
