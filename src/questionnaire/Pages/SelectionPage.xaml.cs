/*
 * Ties the view model's disposal to the page lifecycle through three view model flags. Appearing
 * marks it initialized and clears the navigation and disappearing flags, and disappearing sets the
 * disappearing flag. When the parent changes, those flags decide whether to dispose the view model
 * and drop the page content.
 */
using Acr.UserDialogs;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class SelectionPage : BasePage<SelectionViewModel>
    {
        public SelectionPage()
        {
            InitializeComponent();
        }

        public SelectionPage(SelectionViewModel model) : base(model)
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.IsInitialized = true;
            ViewModel.IsNavigationTo = false;
            ViewModel.IsDisappearing = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.IsDisappearing = true;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // The parent changed while the page was still showing and no navigation flag was set.
            if (ViewModel.IsInitialized && !ViewModel.IsNavigationTo && !ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                Content = null;
            }

            // With the navigation flag set, disposal waits until the page has disappeared.
            if (ViewModel.IsNavigationTo)
            {
                if (ViewModel.IsDisappearing)
                {
                    ViewModel.Dispose();
                    Content = null;
                }
            }
        }
    }
}
