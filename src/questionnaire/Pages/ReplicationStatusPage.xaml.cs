/*
 * Ties a ReplicationStatusViewModel's lifetime to the page, using IsInitialized, IsNavigationTo
 * and IsDisappearing flags set during appearing and disappearing to decide when a parent change
 * disposes it.
 */
using Xamarin.Forms;

using Questionnaire.Core.ViewModels;
using Newtonsoft.Json;

namespace Questionnaire.Core.Pages
{
    public partial class ReplicationStatusPage : BasePage<ReplicationStatusViewModel>
    {
        public ReplicationStatusPage()
        {
            InitializeComponent();
            ViewModel.Init();
        }
        public ReplicationStatusPage(ReplicationStatusViewModel model) : base(model)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each appearance resets both navigation flags before re-running Init, so the next parent
        /// change is judged from this state.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.IsInitialized = true;
            ViewModel.IsNavigationTo = false;
            ViewModel.IsDisappearing = false;
            ViewModel.Init();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.IsDisappearing = true;
            var explicitRoute = ViewModel.IsNavigationTo;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // The page has appeared and neither navigation nor disappearance has been flagged
            // since.
            if (ViewModel.IsInitialized
                && !ViewModel.IsNavigationTo && !ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                // Clearing Content detaches the visual tree.
                this.Content = null;
            }

            // Navigation was flagged and the page has already disappeared.
            if (ViewModel.IsNavigationTo && ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                this.Content = null;
            }
        }
    }
}
