/*
 * Code-behind for an image-editing page whose lifecycle overrides set flags on the view model,
 * which OnParentSet reads to decide when to dispose it and clear the page content. The editor's
 * save event is redirected to the view model.
 */
using System;
using Acr.UserDialogs;
using System.Threading.Tasks;
using Questionnaire.Core.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.ViewModels;
using Syncfusion.XForms.Buttons;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.XForms.ComboBox;
using Xamarin.Essentials;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagePage : BasePage<ImageViewModel>
    {
        #region Constructors

        public ImagePage()
        {
            InitializeComponent();
        }

        public ImagePage(ImageViewModel model)
            : base(model)
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // These flags are reset on every appearance so that OnParentSet judges only the
            // current visit.
            ViewModel.IsInitialized = true;
            ViewModel.IsNavigationTo = false;
            ViewModel.IsDisappearing = false;
            // When returning from taking a photo, Init is skipped; otherwise it runs off the UI
            // thread.
            if (!ViewModel.TakingPhoto)
                await Task.Run(() => ViewModel?.Init());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Records the disappearance so that OnParentSet can tell a removal that follows
            // navigation.
            ViewModel.IsDisappearing = true;
            if (!ViewModel.IsNavigationTo)
            {
                if (ViewModel.TakingPhoto)
                {
                    return;
                }
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // For example, an initialized page that is neither navigating nor disappearing gets
            // disposed here.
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

        void Handle_ImageSaving(object sender, Syncfusion.SfImageEditor.XForms.ImageSavingEventArgs args)
        {
            ViewModel.SaveAndExit(args);
            // Cancelling stops the editor's own save, so only SaveAndExit handles the image.
            args.Cancel = true;
        }

        void Canvas_ItemSelected(object sender, Syncfusion.SfImageEditor.XForms.ItemSelectedEventArgs args)
        {

        }

        #endregion Methods
    }
}
