/*
 * Shows a view-model-backed list page that clears each tapped row's selection after a short pause.
 * OnAppearing and OnDisappearing set lifecycle flags on the view model. OnParentSet reads those
 * flags to decide whether to dispose the view model and drop the page content.
 */
using Questionnaire.Core.ViewModels;
using Syncfusion.SfComboBox.XForms;
using System.Threading.Tasks;

namespace Questionnaire.Core.Pages
{
    public partial class MultiSelectPage : BasePage<MultiSelectViewModel>
    {
        public MultiSelectPage()
        {
            InitializeComponent();
        }

        public MultiSelectPage(MultiSelectViewModel model) : base(model)
        {
            InitializeComponent();

            MainListView.ItemTapped += async (sender, e) =>
            {
                if (e.Item == null)
                    return;

                // The pause keeps the tapped row highlighted briefly before its selection is
                // cleared.
                await Task.Delay(500);

                ((Xamarin.Forms.ListView)sender).SelectedItem = null;
            };
           
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            //viewmodel setup
            this.ViewModel.IsInitialized = true;
            // These flags are reset on every appearance so that OnParentSet judges only the
            // current display.
            this.ViewModel.IsNavigationTo = false;
            this.ViewModel.IsDisappearing = false; 

            //viewmodel refresh
            await ViewModel?.Refresh();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.ViewModel.IsDisappearing = true;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // The page was shown, is not flagged for navigation and has not disappeared.
            if (this.ViewModel.IsInitialized && !this.ViewModel.IsNavigationTo && !this.ViewModel.IsDisappearing)
            {
                this.ViewModel.Dispose();
                this.Content = null;
            }

            // The page was flagged for navigation and has already disappeared.
            if (this.ViewModel.IsNavigationTo && this.ViewModel.IsDisappearing)
            {
                this.ViewModel.Dispose();
                this.Content = null;
            }

        }
    }
}
