using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Helper;

using Questionnaire.Core.Common;
using Questionnaire.Core.Controller;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;
using Questionnaire.Core.Utilities;
using Questionnaire.Core.Models;
using Couchbase.Lite;
using MetaMedia;
using Xamarin.Essentials;
using Plugin.Media.Abstractions;
using Plugin.Media;

#if __IOS__
using Questionnaire.iOS.CustomRenderer;
#endif

#if __ANDROID__
using Questionnaire.Android.CustomRenderer;
using Android.Provider;
using Android.Database;
using MetaMedia;
#endif

namespace Questionnaire.Core.Pages
{
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {


        public QuestionInteractivePage()
        {
            InitializeComponent();
            Helpers.OnDeviceOrientationChanged -= Helpers_OnDeviceOrientationChanged;
            Helpers.OnDeviceOrientationChanged += Helpers_OnDeviceOrientationChanged;

            var orientation = Helpers.CurrentOrientation();
            this.DeviceOrientationChanged(orientation);
        }


        private void Helpers_OnDeviceOrientationChanged(object sender, Plugin.DeviceOrientation.Abstractions.OrientationChangedEventArgs e)
        {
            var orientation = Helpers.CurrentOrientation();
            this.DeviceOrientationChanged(orientation);
            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Helpers.OnDeviceOrientationChanged -= Helpers_OnDeviceOrientationChanged;
            Helpers.OnDeviceOrientationChanged += Helpers_OnDeviceOrientationChanged;
        }

        protected override void OnDisappearing()
        {
            Helpers.OnDeviceOrientationChanged -= Helpers_OnDeviceOrientationChanged;
            base.OnDisappearing();
        }

    }
}
