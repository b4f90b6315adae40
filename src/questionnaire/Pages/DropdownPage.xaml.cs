/*
 * Shows a dropdown list bound to a DropdownViewModel and keeps lifecycle flags on that view model.
 * OnAppearing resets the flags and refreshes the data, and OnDisappearing marks the page as
 * leaving. OnParentSet reads those flags to decide when to dispose the view model and drop the
 * page content.
 */
using System;
using Xamarin.Forms;
using Questionnaire.Core.ViewModels;
using System.Threading.Tasks;

namespace Questionnaire.Core.Pages
{
    public partial class DropdownPage : BasePage<DropdownViewModel>
    {
        public DropdownPage()
        {
            InitializeComponent();
        }

        public DropdownPage(DropdownViewModel model) : base(model)
        {
            InitializeComponent();

            // Clearing SelectedItem after each tap removes the row highlight. Taps that carry no
            // item are ignored.
            this.MainListView.ItemTapped += (object sender, ItemTappedEventArgs e) =>
            {
                if (e.Item == null)
                    return;
                Task.Delay(500);

                ((ListView)sender).SelectedItem = null;
            };


        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Resetting the flags on every appearance lets OnParentSet treat the page as
            // initialized, shown and not leaving.
            this.ViewModel.IsInitialized = true;
            this.ViewModel.IsNavigationTo = false;
            this.ViewModel.IsDisappearing = false;

            await this.ViewModel?.Refresh();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            this.ViewModel.IsDisappearing = true;
        }
        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Either condition disposes the view model and nulls Content.
            if (this.ViewModel.IsInitialized && !this.ViewModel.IsNavigationTo && !this.ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                Content = null;
            }

            if (this.ViewModel.IsNavigationTo && this.ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                Content = null;
            }
        }
    }
}
