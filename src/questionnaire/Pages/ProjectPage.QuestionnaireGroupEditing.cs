/*
 * Opens the group editor for a questionnaire the user picks, and wires sign-out on the project
 * page. A pick in the ListView that is the first child of mainLayout is matched by position to
 * ViewModel.LoadQuestionnaireList, so both lists must keep the same order. The questionnaire's
 * document is read from the local database and its first group is shown in an ItemChildDetailPage.
 * The surveying fields keep that questionnaire, document and group until the detail page reports
 * completion, which saves the group and starts an upload.
 */
using System;
using System.Linq;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DLToolkit.Forms.Controls;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;
using Questionnaire.Core.Behaviors;
using System.Collections.Generic;
using Questionnaire.Core.Repo.Documents;
using Questionnaire.Core.Model;
using static Questionnaire.Core.Views.ItemChildDetailPage;
using Xamarin.CommunityToolkit.Extensions;
using Acr.UserDialogs;

namespace Questionnaire.Core.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectPage : BasePage<ProjectViewModel> {

        Models.Questionnaire surveyingQuestionnaire;
        QuestionnaireDocument surveyingQuestionnaireDocument;
        QuestionnaireGroup surveyingGroup;

        protected override void SetBindingContext() {
            if (BindingContext is ProjectViewModel detailVM) {
                // The command's own parameter is what gets signed out, not the captured detailVM.
                detailVM.ShowSignOutMessageCommand = new Command<ProjectViewModel>((itemVM) => OnShowSignOutMessageCommand(itemVM));
            }
        }

        async void OnShowSignOutMessageCommand(ProjectViewModel projectVM) {
            // The loading overlay stays up until the cleanup finishes; only then is the login page
            // pushed.
            UserDialogs.Instance.Loading(Strings.Language.RemovingData);
            await projectVM.CleanQuestionnaireDataAndSignOut();
            UserDialogs.Instance.HideLoading();
            await App.Current.MainPage.Navigation.PushAsync(new LoginPage());
        }


        protected override void OnDisappearing() {
            base.OnDisappearing();

            // Runs on every disappearance, including when a pushed detail page covers this one.
            App.NavigationService.RemoveFromStack(this);
        }

        #region 


        List<Element> selectedQuestionnaire;
        public List<Element> SelectedQuestionnaire {
            get => selectedQuestionnaire;
            set {
                // Reference comparison, so picking the same list again neither reloads nor reopens
                // the editor.
                if (selectedQuestionnaire == value) {
                    return;
                }

                selectedQuestionnaire = value;
                // IndexOf compares list references: the third list in ItemsSource gives 2 and
                // picks LoadQuestionnaireList[2]. A list not in ItemsSource gives -1, and the
                // indexer then throws.
                var index = ((List<List<Element>>)(mainLayout.Children[0] as ListView).ItemsSource).IndexOf(value);
                var reloadQuestionnaire = ViewModel.LoadQuestionnaireList[index];
                ViewModel.SelectedQuestionnaire = reloadQuestionnaire;
                OnProjectItemEditing(reloadQuestionnaire);
                OnPropertyChanged(nameof(SelectedQuestionnaire));
            }
        }

        void OnProjectItemEditing(Models.Questionnaire questionnaire) {
            surveyingQuestionnaire = questionnaire;
            // Documents are keyed by the questionnaire id as a string.
            surveyingQuestionnaireDocument = ViewModel.LocalDbService.GetDocument<QuestionnaireDocument>(surveyingQuestionnaire.QuestionnaireId.ToString());
            GotoGroupQuestionPageAsync();
        }

        public async void GotoGroupQuestionPageAsync() {
            // First() throws if the document has no groups.
            surveyingGroup = surveyingQuestionnaireDocument.Groups.First();

            BizRuleUtil.BindReferencedQuestionData(surveyingGroup.Questions, false);
            
            var page = new ItemChildDetailPage(surveyingQuestionnaireDocument.Groups, surveyingGroup, false) { itemCompleteAction = OnItemCompleted };
            // The detail page's view model gets the same services as this page's view model.
            page.ViewModel.LocalDbService = ViewModel.LocalDbService;
            page.ViewModel.TimerManager = ViewModel.TimerManager;
            page.ViewModel.CommonServices = ViewModel.CommonServices;
            page.ViewModel.LocationManager = ViewModel.LocationManager;
            page.ViewModel.CrashManager = ViewModel.CrashManager;
            page.ViewModel.FusedLocation = ViewModel.FusedLocation;
            page.ViewModel.SnackbarManager = ViewModel.SnackbarManager;
            page.ViewModel.Questionnaire = surveyingQuestionnaireDocument;
            page.ActionOnDirty = ExitFromGroupPageAsync;
            page.ViewModel.RuleSatisfiedCode = ViewModel.RuleSatisfiedCode;
            page.ViewModel.RuleUnsatisfiedCode = ViewModel.RuleUnsatisfiedCode;
            // The push is not awaited, so the method returns before navigation completes.
            _ = App.CurrentMasterNavPage.PushAsync(page);
        }

        async void OnItemCompleted(QuestionnaireGroup group) {
            // ConfigureAwait(true) resumes on the captured context before the upload starts.
            await BizActionUtil.SaveQuestionnaireDocumentAsync(ViewModel.LocalDbService, group, this).ConfigureAwait(true);

            // Not awaited: the whole document is uploaded, not just the completed group.
            BizActionUtil.UploadQuestionnaireDocumentAsync(ViewModel.LocalDbService, surveyingQuestionnaireDocument, true);
        }

        void ExitFromGroupPageAsync(object sender, EventArgs e) {
            ViewModel.IsProjectListEnabled = true;
        }
        #endregion
    }
}
