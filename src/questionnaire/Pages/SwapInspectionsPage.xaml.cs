/*
 * Ties a SwapInspectionsViewModel's lifetime to the page. OnAppearing and OnDisappearing set the
 * view model's flags, and OnParentSet reads them to decide whether to dispose the view model and
 * clear Content.
 */
using MetaMediaPlugin.Controls;
using MetaMediaPlugin;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Data;
using Questionnaire.Core.Sql;
using Questionnaire.Core.ViewModels;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace Questionnaire.Core.Pages
{
	public partial class SwapInspectionsPage : BasePage<SwapInspectionsViewModel>
	{
		public SwapInspectionsPage()
		{
			InitializeComponent();
		}
		public SwapInspectionsPage(SwapInspectionsViewModel model) : base(model)
		{
			InitializeComponent();
			// MainListView exists only after InitializeComponent, so it is passed to the view
			// model afterwards.
			ViewModel.Init(MainListView);
		}
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			ViewModel.IsInitialized = true;
			ViewModel.IsNavigationTo = false;
			ViewModel.IsDisappearing = false;
			ViewModel?.Init();
			// Refresh runs on a thread-pool thread, and the awaited task ends once Refresh has
			// been started.
			await Task.Run(() =>
			{
				ViewModel?.Refresh().GetAwaiter();
			});
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// OnParentSet reads this flag.
			ViewModel.IsDisappearing = true;
		}
		protected override void OnParentSet()
		{
			base.OnParentSet();
			// Disposes a page that has appeared but is neither disappearing nor marked as
			// navigated to.
			if (ViewModel.IsInitialized && !ViewModel.IsNavigationTo && !ViewModel.IsDisappearing)
			{
				ViewModel.Dispose();
				Content = null;
			}
			// Also disposes when both flags are set.
			if (ViewModel.IsNavigationTo && ViewModel.IsDisappearing)
			{
				ViewModel.Dispose();
				Content = null;
			}
		}
	}
}
