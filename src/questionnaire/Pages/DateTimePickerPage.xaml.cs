/*
 * Lets the user pick a date and time in a Syncfusion picker and passes the chosen value to the
 * view model. The OK handler builds a DateTime from the picker's selected column strings and calls
 * SaveAndExit. OnAppearing, OnDisappearing and OnParentSet share three view-model flags. Those
 * flags decide when OnParentSet disposes the view model and clears the page content.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Questionnaire.Core.ViewModels;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class DateTimePickerPage : BasePage<DateTimePickerViewModel>
    {

        public DateTimePickerPage()
        {
            InitializeComponent();

        }

        public DateTimePickerPage(DateTimePickerViewModel model) : base(model)
        {
            InitializeComponent();
            // Opens the picker as soon as the page is constructed with a view model.
            date.IsOpen = true;
        }

        private void date_OkButtonClicked(object sender, SelectionChangedEventArgs e)
        {
            ObservableCollection<object> value = (ObservableCollection<object>)date.SelectedItem;
            // The five columns are year, month name, day, hour and minute. The month becomes 1–12
            // from its position in date.Month, so the third entry gives 3. Seconds are fixed at 0,
            // and Int32.Parse throws if a column holds non-numeric text.
            DateTime newDateTime = new DateTime(Int32.Parse((string)value[0]), date.Month.IndexOf(value[1]) + 1, Int32.Parse((string)value[2]), Int32.Parse((string)value[3]), Int32.Parse((string)value[4]), 0);
            ViewModel.SaveAndExit(newDateTime);
        }

        private void date_OnColumnLoaded(object sender, ColumnLoadedEventArgs e)
        {
            // Android and iOS give each of the five columns a width of 100. Other platforms set
            // only column 0, to 130.
            if (Device.RuntimePlatform == "Android")
            {
                if (e.Column == 0)
                    e.ColumnWidth = 100;
                if (e.Column == 1)
                    e.ColumnWidth = 100;
                if (e.Column == 2)
                    e.ColumnWidth = 100;
                if (e.Column == 3)
                    e.ColumnWidth = 100;
                if (e.Column == 4)
                    e.ColumnWidth = 100;

            }
            else if (Device.RuntimePlatform == "iOS")
            {
                if (e.Column == 0)
                    e.ColumnWidth = 100;
                if (e.Column == 1)
                    e.ColumnWidth = 100;
                if (e.Column == 2)
                    e.ColumnWidth = 100;
                if (e.Column == 3)
                    e.ColumnWidth = 100;
                if (e.Column == 4)
                    e.ColumnWidth = 100;

            }
            else
            {
                if (e.Column == 0)
                    e.ColumnWidth = 130;
            }
        }

        protected override async void OnAppearing()
        {

            base.OnAppearing();
            ViewModel.IsInitialized = true;
            ViewModel.IsNavigationTo = false;
            ViewModel.IsDisappearing = false;
            // The flags are reset before Init runs, and Init runs on a thread-pool thread rather
            // than the UI thread.
            await Task.Run(() =>
            {

                ViewModel?.Init();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.IsDisappearing = true;
        }
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // OnParentSet disposes when the page was initialized and is neither being navigated to
            // nor disappearing. It also disposes when both of those flags are set.
            if (ViewModel.IsInitialized && !ViewModel.IsNavigationTo && !ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                this.Content = null;
            }

            if (ViewModel.IsNavigationTo && ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                this.Content = null;
            }
        }
    }
}
