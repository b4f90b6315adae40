/*
 * Ties this page's lifecycle events to SectionMassUpdateViewModel through three flags it holds.
 * Appearing resets the flags and calls Init with the list view. Disappearing sets IsDisappearing
 * and saves section info unless IsNavigationTo is set. A parent change disposes the view model and
 * clears Content in two flag combinations.
 */
using Questionnaire.Core.Interfaces;
using Questionnaire.Core.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SectionMassUpdatePage : BasePage<SectionMassUpdateViewModel>
    {
        public SectionMassUpdatePage()
        {
            InitializeComponent();
        }

        public SectionMassUpdatePage(SectionMassUpdateViewModel model) : base(model)
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Resetting the flags before Init means a later OnParentSet sees an initialized page
            // that is neither navigating nor disappearing.
            this.ViewModel.IsInitialized = true;
            this.ViewModel.IsNavigationTo = false;
            this.ViewModel.IsDisappearing = false;
            this.ViewModel?.Init(MainListView);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.ViewModel.IsDisappearing = true;
            if (!this.ViewModel.IsNavigationTo)
            {
                this.ViewModel.UpdateSecitonInfo();
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Case one: the parent changes after appearing while IsNavigationTo and IsDisappearing
            // are both false.
            if (this.ViewModel.IsInitialized && !this.ViewModel.IsNavigationTo && !this.ViewModel.IsDisappearing)
            {
                this.ViewModel.Dispose();
                this.Content = null;
            }

            // Case two: both flags are true, so IsDisappearing was set by OnDisappearing.
            if (this.ViewModel.IsNavigationTo && this.ViewModel.IsDisappearing)
            {
                this.ViewModel.Dispose();
                this.Content = null;
            }
        }
    }
}
