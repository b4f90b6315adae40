/*
 * Sets up the app: it registers Syncfusion licenses, builds the root view model and main page,
 * then asks for camera and location permissions on the UI thread. Two flags live in
 * Application.Current.Properties under fixed keys, so they read as false until first written. The
 * lifecycle overrides flip the sleep flag, and resume reopens the model's database.
 */
using Acr.UserDialogs;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Questionnaire.Core.Models;
using Questionnaire.Core.ViewModels;
using Syncfusion.Licensing;
using Syncfusion.XForms.PopupLayout;
using System;
using Xamarin.Forms;
using Questionnaire.Core.Pages;
using System.Net.Http;
using Questionnaire.Core.Services;

namespace Questionnaire
{
    public partial class App : Application
    {
        /// <summary>
        /// Created once in the constructor and also used as the BindingContext. OnResume calls into
        /// it, so it must be set before any resume.
        /// </summary>
        private AppViewModel Model;
        public bool IsSleeping
        {
            get
            {
                // A missing key reads as false, for example on first launch before OnSleep has
                // run.
                if (!Application.Current.Properties.ContainsKey("IsSleeping"))
                    return false;

                return (bool)Application.Current.Properties["IsSleeping"];
            }
            set
            {
                // Updates the entry when it exists and adds it otherwise, because calling Add on
                // an existing key would throw.
                if (Application.Current.Properties.ContainsKey("IsSleeping"))
                    Application.Current.Properties["IsSleeping"] = value;
                else
                    Application.Current.Properties.Add("IsSleeping", value);

            }
        }
        public bool IsSubmitted
        {
            get
            {

                if (!Application.Current.Properties.ContainsKey("IsSubmitted"))
                    return false;

                return (bool)Application.Current.Properties["IsSubmitted"];
            }
            set
            {
                if (Application.Current.Properties.ContainsKey("IsSubmitted"))
                    Application.Current.Properties["IsSubmitted"] = value;
                else
                    Application.Current.Properties.Add("IsSubmitted", value);
            }
        }
        public App()
        {
            // Licenses are registered before InitializeComponent, so they are in place before any
            // Syncfusion control is built.
            SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY_1");
            SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY_2");
            SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY_3");
            // Reset on every construction, so a value stored by an earlier session does not carry
            // over.
            IsSubmitted = false;
            InitializeComponent();
            Model = new AppViewModel();
            BindingContext = Model;
            Model.Init();
            MainPage = new MainPage();
            MainPage.BackgroundColor = Color.Blue;
            // Queued to the main thread, so the permission prompts run after the constructor has
            // returned.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // iOS asks for camera access through a platform dependency service and Android
                // through the permissions plugin. Other platforms skip the camera request.
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    var approval = DependencyService.Get<IDeviceApprovalDependencyService>();
                    approval.RequestCamera();
                }
                else if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                {
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                    if (status != PermissionStatus.Granted)
                    {
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera });
                        status = results[Permission.Camera];
                    }
                }
                // Location is checked on every platform and requested only when it is not already
                // granted.
                var status1 = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (status1 != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Location });
                    status1 = results[Permission.Location];
                }

            });
        }
        protected override void OnStart()
        {
            // Handle when your app starts
        }
        protected override void OnSleep()
        {
            // Handle when your app sleeps
            IsSleeping = true;
        }
        protected override void OnResume()
        {
            // Handle when your app resumes
            IsSleeping = false;
            // Reopens the database through the model each time the app returns from sleep.
            Model.OpenDatabase();
        }
    }
}
