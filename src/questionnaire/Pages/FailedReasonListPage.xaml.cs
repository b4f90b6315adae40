/*
 * Shows a tappable list bound to a FailedReasonListViewModel, refreshing it on appearing and
 * clearing the selection after each tap. Appearing and disappearing set lifecycle flags on the
 * view model, which OnParentSet reads to decide when to dispose it and drop Content.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.ViewModels;
using Questionnaire.Core.Pages;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FailedReasonListPage : BasePage<FailedReasonListViewModel>
    {
        public FailedReasonListPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only this constructor hands the model to the base page and hooks taps.
        /// </summary>
        public FailedReasonListPage(FailedReasonListViewModel model) : base(model)
        {
            InitializeComponent();
            // Clearing SelectedItem after a tap removes the highlight so the same row can be
            // tapped again.
            MainListView.ItemTapped += (sender, e) =>
            {
                if (e.Item == null) return;
                Task.Delay(500);
                ((ListView)sender).SelectedItem = null;
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.IsInitialized = true;
            ViewModel.IsNavigationTo = false;
            ViewModel.IsDisappearing = false;
            await ViewModel?.Refresh();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.IsDisappearing = true;
            bool goingBack = ViewModel.IsNavigationTo;
        }

        /// <summary>
        /// Tears down when a shown page is reparented without navigating or disappearing, or when
        /// IsNavigationTo and IsDisappearing are both set.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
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
