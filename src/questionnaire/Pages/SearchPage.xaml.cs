/*
 * Page bound to a SearchViewModel. Its lifecycle handlers record flags on the view model, and
 * OnParentSet reads those flags to decide when to dispose the view model and detach the page
 * content.
 */
using Questionnaire.Core.Interfaces;
using Xamarin.Forms;
using Xamarin.Essentials;
using Questionnaire.Core.Models;
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
    public partial class SearchPage : BasePage<SearchViewModel>
	{
        public SearchPage()
        {
			InitializeComponent();
        }

        public SearchPage(SearchViewModel model) : base(model)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Appearing marks the view model initialized and clears both the navigation and
        /// disappearing flags, so each visit starts from the same state.
        /// </summary>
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
            var isNavigationTo = ViewModel.IsNavigationTo;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // The two conditions exclude each other through IsNavigationTo, so at most one dispose
            // runs per parent change.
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
	}
}
