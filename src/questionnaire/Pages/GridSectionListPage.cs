/*
 * Hosts a SectionListViewModel and drives it from page lifecycle events. Appearing resets three
 * shared flags, initializes the view model and starts a refresh; disappearing sets one flag;
 * parent changes read the flags to decide when to dispose the view model and clear the content.
 */
using Acr.UserDialogs;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Questionnaire.Core.Controls;
using Questionnaire.Core.Models;
using Questionnaire.Core.Models.DB;
using Questionnaire.Core.Utils;
using Questionnaire.Core.ViewModels;
using Syncfusion.ListView.XForms;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    public partial class GridSectionListPage : BasePage<SectionListViewModel>
    {
        public GridSectionListPage()
        {
            InitializeComponent();
        }

        public GridSectionListPage(SectionListViewModel model) : base(model)
        {
            // InitializeComponent must run first, since it is what assigns MainListView before it
            // is handed to the view model.
            InitializeComponent();

            ViewModel.Init(MainListView);
		}

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Width greater than height counts as landscape: 800x480 passes true, while 480x800 or
            // a square size passes false.
            ViewModel.SetNumberOfColumns(width > height);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            ViewModel.IsInitialized = true;
            ViewModel.IsNavigationTo = false;
            ViewModel.IsDisappearing = false;

            ViewModel?.Init();

            // Starting Refresh on a thread-pool thread lets OnAppearing return without running it
            // on the UI thread.
            await Task.Run(() =>
            {
                ViewModel?.Refresh().GetAwaiter();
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

            // The page is disposed either when initialized, not navigating and still visible, or
            // when navigating after it has disappeared.
            if (ViewModel.IsInitialized &&
                !ViewModel.IsNavigationTo &&
                !ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                Content = null;
            }

            if (ViewModel.IsNavigationTo &&
                ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                Content = null;
            }
        }
    }
}
