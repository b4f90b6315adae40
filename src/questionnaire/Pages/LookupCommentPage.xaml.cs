/*
 * Hosts a list bound to a LookupCommentViewModel and tracks page lifecycle in that view model's
 * flags. OnAppearing marks it initialized, clears the navigation and disappearing flags, then
 * refreshes. OnDisappearing sets the disappearing flag, and OnParentSet reads all three flags to
 * decide whether to dispose the view model.
 */
using System.Threading.Tasks;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class LookupCommentPage : BasePage<LookupCommentViewModel>
    {
        public LookupCommentPage()
        {
            InitializeComponent();
        }

        public LookupCommentPage(LookupCommentViewModel model) : base(model)
        {
            InitializeComponent();
            
            // Each tapped row is deselected so tapping the same row again raises the event again.
            MainListView.ItemTapped += (sender, e) =>
            {
                if (e.Item == null)
                    return;
                Task.Delay(500);
                ((ListView) sender).SelectedItem = null; //de-select the row
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Resetting the flags on each appearance keeps OnParentSet from acting on a previous
            // visit's state.
            ViewModel.IsInitialized = true;
            ViewModel.IsNavigationTo = false;
            ViewModel.IsDisappearing = false;
            await ViewModel?.Refresh();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.IsDisappearing = true;
            bool isNavTo = ViewModel.IsNavigationTo;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (ViewModel.IsInitialized && !ViewModel.IsNavigationTo && !ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
            }
            
            // When both flags are set, the content is also detached after the view model is
            // disposed.
            if (ViewModel.IsNavigationTo && ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                this.Content = null;
            }
        }
    }
}
