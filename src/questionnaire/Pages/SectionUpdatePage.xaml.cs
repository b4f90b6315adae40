/*
 * Ties the page lifecycle to its SectionUpdateViewModel through three flags: OnAppearing and
 * OnDisappearing set them, and OnParentSet reads them to decide when to dispose the view model and
 * drop the page content.
 */
using Couchbase.Lite;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Permissions;
using Xamarin.CommunityToolkit.Extensions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms.Internals;
using Acr.UserDialogs;
using Questionnaire.Core.Services;
using Plugin.Media.Abstractions;
using Plugin.Media;
using SignaturePad.Forms;
using Questionnaire.Core.Models;

namespace Questionnaire.Core.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SectionUpdatePage : BasePage<SectionUpdateViewModel>
	{
		
		public SectionUpdatePage()
		{
			InitializeComponent();
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Clearing both flags on each appearance keeps an earlier disappearance from counting
			// toward disposal.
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
			// Covers a parent change while the page is still showing and IsNavigationTo is false.
			if (this.ViewModel.IsInitialized && !this.ViewModel.IsNavigationTo && !this.ViewModel.IsDisappearing)
			{
				this.ViewModel.Dispose();
				this.Content = null;


			}
			// Also disposes once IsNavigationTo is set and the page has disappeared.
			if (this.ViewModel.IsNavigationTo && this.ViewModel.IsDisappearing)
			{
				this.ViewModel.Dispose();
				this.Content = null;

			}
		}

		public SectionUpdatePage(SectionUpdateViewModel model) : base(model)
		{
			InitializeComponent();


		}
	}
}
