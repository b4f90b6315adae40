/*
 * Login page that keeps lifecycle flags on its view model and uses them in OnParentSet to decide
 * when to dispose the view model and clear the page content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
    // Main login page to provide user login use themselves name or email address and password.
    public partial class LoginPage : BasePage<LoginViewModel>
    {
        public LoginPage()
        {
            InitializeComponent();
            ViewModel.Init();
        }

        public LoginPage(LoginViewModel model) : base(model)
        {
            InitializeComponent();
            ViewModel.Init();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Every appearance marks the model initialized and clears both other flags, so earlier
            // visits do not affect the next parent change.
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

            // Disposes when the page has appeared and IsDisappearing is still false.
            if (ViewModel.IsInitialized && !ViewModel.IsNavigationTo && !ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                Content = null;
            }

            // Disposes once the page has disappeared with IsNavigationTo set.
            if (ViewModel.IsNavigationTo && ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                Content = null;
            }
        }
    }
}
