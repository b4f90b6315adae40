/*
 * Runs an image editor page whose view model carries lifecycle flags deciding when the page tears
 * itself down. OnAppearing resets the flags and initializes the view model on a background task.
 * OnDisappearing marks the page as leaving, and OnParentSet then disposes the view model and
 * clears Content when the flags match. Saving an image passes the event arguments to SaveAndExit.
 */
using System;
using System.Runtime.InteropServices;
using Questionnaire.Core.Controllers;
using Questionnaire.Core.ViewModels;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlipImagePage : BasePage<FlipImageViewModel>
    {
        public FlipImagePage()
        {
            InitializeComponent ();
        }

        public FlipImagePage(FlipImageViewModel model) : base(model)
        {
            InitializeComponent ();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.IsInitialized = true;
            ViewModel.IsNavigationTo = false;
            ViewModel.IsDisappearing = false;
            // Init runs on a thread-pool task, so the UI thread is not held while it works.
            await System.Threading.Tasks.Task.Run(() =>
            {
                ViewModel?.Init();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.IsDisappearing = true;
            _ = ViewModel.IsNavigationTo;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Teardown happens in two flag states: initialized, not navigated to and not
            // disappearing; or navigated to and already disappearing.
            if (ViewModel.IsInitialized && !ViewModel.IsNavigationTo && !ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                Content = null;
            }
            if (ViewModel.IsNavigationTo && ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                Content = null;
            }
        }

        void Handle_ImageSaving(object sender, ImageSavingEventArgs args)
        {
            ViewModel.SaveAndExit(args);
        }
    }
}
