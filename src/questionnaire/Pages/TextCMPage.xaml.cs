/*
 * Xamarin.Forms page for TextCMViewModel that records appearing and disappearing as flags on its
 * view model. When the parent changes, it reads those flags to decide whether to dispose the view
 * model and drop the page content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextCMPage : BasePage<Questionnaire.Core.ViewModels.TextCMViewModel>
    {
        public TextCMPage()
        {
            InitializeComponent();
            // Both constructors call Init only after InitializeComponent, so the XAML is built
            // first.
            this.ViewModel.Init();
        }

        public TextCMPage(ViewModels.TextCMViewModel model) : base(model)
        {
            InitializeComponent();
            this.ViewModel.Init();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Appearing resets the flags, so a later parent change is judged against the page's
            // latest visible state.
            this.ViewModel.IsInitialized = true;
            this.ViewModel.IsNavigationTo = false;
            this.ViewModel.IsDisappearing = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            this.ViewModel.IsDisappearing = true;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // The page was shown, is not marked as a navigation target, and has not disappeared,
            // yet its parent changed.
            if (this.ViewModel.IsInitialized && !this.ViewModel.IsNavigationTo && !this.ViewModel.IsDisappearing)
            {
                this.ViewModel.Dispose();
                this.Content = null;
            }

            // The second case covers a page that is marked as a navigation target and has already
            // disappeared.
            if (this.ViewModel.IsNavigationTo && this.ViewModel.IsDisappearing)
            {
                this.ViewModel.Dispose();
                this.Content = null;
            }
        }
    }
}
