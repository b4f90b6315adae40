/*
 * Builds the supplementary-question page: the constructor loads its layout and injects
 * dependencies through a resolution provider keyed to this page instance. Each time the page
 * appears, it resets the view model's overlay flag and reloads the list's items. Style lookups
 * check page resources before application resources.
 */
namespace Questionnaire.Core.Pages
{
    using System;
    using Autofac;
    using EpicCreations.AutofacResolutionAttributes;
    using MetaMedia.Interface;
    using Newtonsoft.Json;
    using questionnaire.CloudServices;
    using questionnaire.DependencyInject;
    using questionnaire.Helpers;
    using questionnaire.Helpers.Sqlite;
    using questionnaire.Interface;
    using Questionnaire.Core.ViewModels;
    using Syncfusion.DataSource.Extensions;
    using Syncfusion.ListView.XForms;
    using Syncfusion.SfListView.XForms;
    using Syncfusion.Windows.Tools;
    using Xamarin.Forms;
    using Task = System.Threading.Tasks.Task;


    public partial class QuestionSupplementPage : BasePage<QuestionSupplementViewModel>
    {
        /// <summary>
        /// Provider for this page instance; the constructor uses it to fill members marked for
        /// resolution.
        /// </summary>
        private readonly IResolutionProvider _resolutionProvider;

        public QuestionSupplementPage()
        {
            InitializeComponent();

            // The key is this instance's hash code as a string, so the provider lookup is tied to
            // this particular page object.
            _resolutionProvider = ResolutionMap.GetResolutionProviderExistingContainer(this.GetHashCode().ToString());
            ResolutionAttribute.AddResolutionToInstance(_resolutionProvider, this);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.IsOverlay = false;
            // Because this handler is async void, an exception from the refresh cannot be caught
            // by whoever raised the appearing event.
            await lv_questionSupplement.RefreshItemSource();
        }

        private Style FindStyle(string key)
        {
            // Page resources take priority. If the key exists here but the value is not a Style,
            // the method returns null without checking the application resources.
            if (Resources != null && Resources.TryGetValue(key, out var pageValue))
            {
                return pageValue as Style;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue as Style;
            }

            return null;
        }
    }
}
