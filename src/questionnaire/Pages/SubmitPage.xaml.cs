/*
 * Ties the view model's lifetime to page events through three flags kept on the view model:
 * IsNavigationTo, IsInitialized and IsDisappearing. OnAppearing sets them, OnDisappearing marks
 * the page as leaving, and OnParentSet reads them to decide whether to dispose the view model and
 * clear the page content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.ViewModels;
using Syncfusion.ListView.XForms;
using S = Questionnaire.Core.Services;

namespace Questionnaire.Core.Pages
{
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
        public SubmitPage()
        {
            InitializeComponent();
        }

        public SubmitPage(SubmitViewModel model) : base(model)
        {
            InitializeComponent();

            MainListView.Loaded += MainListView_Loaded;
        }

        void MainListView_Loaded(object sender, ListViewLoadedEventArgs e)
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Init runs only when IsNavigationTo is false. All three flags are then reset, whether
            // or not Init ran.
            if (!ViewModel.IsNavigationTo)
            {
                ViewModel.Init();
            }

            ViewModel.IsInitialized = true;
            ViewModel.IsNavigationTo = false;
            ViewModel.IsDisappearing = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // This flag is what lets OnParentSet tell a page being left apart from one still on
            // screen.
            ViewModel.IsDisappearing = true;
            var flag = ViewModel.IsNavigationTo;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Disposal happens in two cases. The first is a parent change on an initialized page
            // that is neither navigating nor disappearing. The second is a parent change while it
            // is both navigating and disappearing.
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
