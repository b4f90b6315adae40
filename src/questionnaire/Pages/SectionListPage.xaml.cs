/*
 * Shows a section list whose view model gets the list view at construction and is steered by three
 * flags across the page's life: appearing resets them and starts a refresh on a background task,
 * disappearing sets one, and a parent change disposes the view model and clears the content when
 * the flags match either disposal case.
 */
using Questionnaire.Core.ViewModels;
using Questionnaire.Core.Resources;
namespace Questionnaire.Core.Pages
{
    public partial class SectionListPage : BasePage<SectionListViewModel>
    {
        public SectionListPage()
        {
            InitializeComponent();
        }

        public SectionListPage(SectionListViewModel model) : base(model)
        {
            InitializeComponent();
            JoinSwipeTemplates();
            // Runs after InitializeComponent, which creates MainListView.
            ViewModel.Init(MainListView);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // With these three values, a parent change while the page is shown meets the first
            // disposal case in OnParentSet.
            this.ViewModel.IsInitialized = true;
            this.ViewModel.IsNavigationTo = false;
            this.ViewModel.IsDisappearing = false;
            ViewModel?.Init();
            await System.Threading.Tasks.Task.Run(() =>
            {
                ViewModel?.Refresh().GetAwaiter();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.IsDisappearing = true;
            var IsNavigationTo = ViewModel.IsNavigationTo;
        }

        // This will remove any circluar refrences and switch over to new page.
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (ViewModel.IsInitialized && !ViewModel.IsNavigationTo && !ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                this.Content = null;
            }
            // Second case: the view model has set IsNavigationTo and the page has disappeared.
            if (ViewModel.IsNavigationTo && ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                this.Content = null;
            }
        }
    }
}
