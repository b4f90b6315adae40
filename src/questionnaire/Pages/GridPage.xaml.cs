/*
 * Loads and tears down a grid of question cells, with lifecycle flags on the GridViewModel
 * deciding when each step happens. OnAppearing resets the flags and runs Init off the UI thread,
 * OnDisappearing marks the page as leaving, and OnParentSet disposes the view model and clears
 * Content. Cell events from the question group are passed on to the view model.
 */
using System;
using Questionnaire.Core.Models;
using Questionnaire.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class GridPage : BasePage<GridViewModel>
    {
        public GridPage()
        {
            InitializeComponent();
        }

        public GridPage(GridViewModel model) : base(model)
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            ViewModel.IsInitialized = true;
            ViewModel.IsDisappearing = false;
            ViewModel.IsNavigationTo = false;

            // Init runs only when NavigateToChild is false, and Task.Run moves its work off the UI
            // thread.
            if (!ViewModel.NavigateToChild)
                await System.Threading.Tasks.Task.Run(() =>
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

            // After a first appearance, a parent change while the page is neither disappearing nor
            // flagged IsNavigationTo disposes the view model.
            if (ViewModel.IsInitialized)
            {
                if (!ViewModel.IsNavigationTo && !ViewModel.IsDisappearing)
                {
                    ViewModel.Dispose();
                    Content = null;
                }
            }

            // OnAppearing clears both flags, so this branch needs both set again afterwards.
            if (ViewModel.IsNavigationTo && ViewModel.IsDisappearing)
            {
                ViewModel.Dispose();
                Content = null;
            }
        }

        void BindableQuestionGroup_GotoDropdown(object sender, Models.QuestionCellModel e)
        {
            ViewModel.ShowDropdown(e);
        }

        void BindableQuestionGroup_GotoImage(object sender, Models.QuestionCellModel e)
        {
            ViewModel.ShowImage(e);
        }

        void BindableQuestionGroup_GotoComment(object sender, Models.QuestionCellModel e)
        {
            ViewModel.ShowComment(e);
        }
        void BindableQuestionGroup_UpdateCheckbox(object sender, bool e)
        {
            // The sender must be the QuestionCellModel itself, or this cast throws.
            ViewModel.UpdateCheckbox((QuestionCellModel)sender, e);
        }
        void BindableQuestionGroup_UpdateRadioSelection(object sender, int e)
        {
            ViewModel.UpdateRadioSelection((QuestionCellModel)sender, e);
        }
    }
}
