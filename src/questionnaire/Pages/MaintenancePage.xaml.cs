using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
    // The maintenance page, missing from the first commit: the plainest page over what MaintenanceViewModel binds,
    // with the life cycle of the other pages.
    public partial class MaintenancePage : BasePage<MaintenanceViewModel>
    {
        public MaintenancePage(MaintenanceViewModel model) : base(model)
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
            if ((ViewModel.IsInitialized && !ViewModel.IsNavigationTo && !ViewModel.IsDisappearing)
                || (ViewModel.IsNavigationTo && ViewModel.IsDisappearing))
            {
                ViewModel.Dispose();
                Content = null;
            }
        }
    }
}
