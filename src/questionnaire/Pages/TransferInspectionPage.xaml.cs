namespace Questionnaire.Core.Pages
{
    using System;
    using System.Threading.Tasks;
    using Questionnaire.Core.ViewModels;
    using Syncfusion.ListView.XForms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Transfer inspection page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferInspectionPage : BasePage<TransferInspectionViewModel>
    {
        /// <summary>
        ///Initializes a new instance of the <see cref="TransferInspectionPage"/> class.
        /// </summary>
        public TransferInspectionPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TransferInspectionPage"/> class with parameters.
        /// </summary>
        /// <param name="model">Model.</param>
        public TransferInspectionPage(TransferInspectionViewModel model)
            : base(model)
        {
            InitializeComponent();
            this.ViewModel.Init(this.MainListView);
        }

        /// <summary>
        /// Call when page appear.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // These flags are reset on each appearance so that OnParentSet judges only the latest
            // visit; IsNavigationTo is cleared until something sets it again.
            this.ViewModel.IsInitialized = true;
            this.ViewModel.IsNavigationTo = false;
            this.ViewModel.IsDisappearing = false;
            this.ViewModel?.Init();

            await Task.Run(() =>
            {
                this.ViewModel?.Refresh().GetAwaiter();
            });
        }

        /// <summary>
        /// Call when page disappear.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // OnParentSet reads this flag to decide whether to dispose the view model.
            this.ViewModel.IsDisappearing = true;
        }

        /// <summary>
        /// Call when parent set.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Parent changed while the page was shown and no navigation or disappearance was
            // flagged, so the view model is disposed and the content released.
            if (this.ViewModel.IsInitialized && !this.ViewModel.IsNavigationTo && !this.ViewModel.IsDisappearing)
            {
                this.ViewModel.Dispose();
                this.Content = null;
            }

            // Both flags set means the page navigated away and disappeared, so it is torn down
            // too.
            if (this.ViewModel.IsNavigationTo && this.ViewModel.IsDisappearing)
            {
                this.ViewModel.Dispose();
                this.Content = null;
            }
        }
    }
}
