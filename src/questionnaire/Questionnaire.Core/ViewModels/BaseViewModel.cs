/*
 * Raises navigation requests as events instead of navigating, so a subscriber carries them out;
 * with no subscriber a request does nothing. The generic bases create the Model, one with its
 * parameterless constructor and the other through Activator.CreateInstance with the session as
 * sole argument.
 */
using System;
using Questionnaire.Core.Models;

namespace Questionnaire.Core.ViewModels
{
    // Navigation is view-model first: a view model asks for the next view model, its page (BasePage) finds the page.
    public abstract class BaseViewModel : NotifyPropertyChanged
    {
        public event Action<object, string> NavigationRequested;
        public event Action BackRequested;
        public event Action BackToRootRequested;

        public bool IsInitialized { get; set; }
        public bool IsNavigationTo { get; set; }
        public bool IsDisappearing { get; set; }
        public bool CanLoadData { get; set; } = true;

        protected void RequestNavigation(object viewModel, string pageKey = null)
        {
            NavigationRequested?.Invoke(viewModel, pageKey);
        }

        protected void RequestBack()
        {
            BackRequested?.Invoke();
        }

        protected void RequestBackToRoot()
        {
            BackToRootRequested?.Invoke();
        }
    }

    public abstract class BaseViewModel<TModel> : BaseViewModel where TModel : new()
    {
        public TModel Model { get; } = new TModel();
    }

    public abstract class BaseViewModel<TModel, TSession> : BaseViewModel
    {
        public TModel Model { get; }

        protected BaseViewModel(TSession session)
        {
            // TModel needs a public constructor taking one argument the session fits; otherwise
            // CreateInstance throws while the view model is constructed.
            Model = (TModel)Activator.CreateInstance(typeof(TModel), session);
        }
    }
}
