using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
    // Base of every page: holds the view model as BindingContext and turns its navigation requests into pages.
    public class BasePage<TViewModel> : ContentPage where TViewModel : BaseViewModel
    {
        [ThreadStatic]
        static object _pendingViewModel;

        public TViewModel ViewModel { get; private set; }

        // Set by SubmitPage.xaml: the page shows no title view.
        public bool HasTitleView { get; set; }

        public BasePage()
            : this(_pendingViewModel as TViewModel)
        {
        }

        public BasePage(TViewModel viewModel)
        {
            _pendingViewModel = null;
            ViewModel = viewModel;
            BindingContext = viewModel;
            if (viewModel != null)
            {
                viewModel.NavigationRequested += (model, pageKey) => Device.BeginInvokeOnMainThread(async () =>
                {
                    viewModel.IsNavigationTo = true;
                    await Navigation.PushAsync(CreatePage(model, pageKey));
                });
                viewModel.BackRequested += () => Device.BeginInvokeOnMainThread(async () =>
                {
                    viewModel.IsNavigationTo = true;
                    await Navigation.PopAsync();
                });
                viewModel.BackToRootRequested += () => Device.BeginInvokeOnMainThread(async () =>
                {
                    viewModel.IsNavigationTo = true;
                    await Navigation.PopToRootAsync();
                });
            }
        }

        // The page of a view model is the BasePage<ThatViewModel> named after it ("LoginViewModel" -> "LoginPage");
        // a page key names a variant ("Grid" -> "GridSectionListPage"). A plain page named after it (AboutPage) makes
        // its own view model.
        static Page CreatePage(object viewModel, string pageKey)
        {
            var modelType = viewModel.GetType();
            var pageName = (pageKey ?? "") + modelType.Name.Replace("ViewModel", "Page");
            var pageType = typeof(BasePage<>).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && (typeof(BasePage<>).MakeGenericType(modelType).IsAssignableFrom(t)
                    || (t.Name == pageName && typeof(Page).IsAssignableFrom(t))))
                .OrderBy(t => t.Name == pageName ? 0 : 1)
                .FirstOrDefault() ?? throw new InvalidOperationException("No page shows " + modelType.Name);
            var withModel = pageType.GetConstructor(new[] { modelType });
            if (withModel != null)
            {
                return (Page)withModel.Invoke(new[] { viewModel });
            }

            _pendingViewModel = viewModel;
            return (Page)Activator.CreateInstance(pageType);
        }
    }
}
