/*
 * Page that wires a QuestionViewModel to its list view and drives the view model through the page
 * lifecycle with three flags. Appearing clears the navigation and disappearing flags and refreshes
 * the data. Disappearing saves section details, and parent changes dispose the view model when
 * those flags match.
 */
using Questionnaire.Core.Parameters;
using Questionnaire.Core.ViewModels;
using Questionnaire.Resx;
using Syncfusion.Data.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        /// <summary>
        /// Becomes false only after the model-taking constructor finishes; the parameterless
        /// constructor leaves it true.
        /// </summary>
        public bool IsInitializing = true;
        public QuestionPage()
        {
            InitializeComponent();
        }
        public QuestionPage(QuestionViewModel model) : base(model)
        {
            InitializeComponent();
            ShowQuestions();
            ViewModel.Init(MainListView);
            IsInitializing = false;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.IsInitialized = true;
            ViewModel.IsNavigationTo = false;
            ViewModel.IsDisappearing = false;
            ViewModel?.Init();
            await ViewModel?.Refresh("");
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.IsDisappearing = true;
            // IsNavigationTo picks the update: full section info by default, only the section name
            // when set.
            if (!ViewModel.IsNavigationTo)
                ViewModel.UpdateSecitonInfo();
            else
            {
                ViewModel.UpdateSecitonName();
            }
        }
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Disposal happens when the page is detached while still showing, or after it
            // disappeared during a navigation.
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
