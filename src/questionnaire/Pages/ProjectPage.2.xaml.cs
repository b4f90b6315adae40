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
        public ProjectPage() : base(new ProjectViewModel()) {
            InitializeComponent();
            MainListView.ItemTemplate = new DataTemplate(CreateProjectItemCell);
        }

        Models.Questionnaire surveyingQuestionnaire;
        QuestionnaireDocument surveyingQuestionnaireDocument;
        QuestionnaireGroup surveyingGroup;

        protected override void SetBindingContext() {
            if (BindingContext is ProjectViewModel detailVM) {
                detailVM.ShowSignOutMessageCommand = new Command<ProjectViewModel>((itemVM) => OnShowSignOutMessageCommand(itemVM));
            }
        }

        async void OnShowSignOutMessageCommand(ProjectViewModel projectVM) {
            UserDialogs.Instance.Loading(Strings.Language.RemovingData);
            await projectVM.CleanQuestionnaireDataAndSignOut();
            UserDialogs.Instance.HideLoading();
            await App.Current.MainPage.Navigation.PushAsync(new LoginPage());
        }

        protected override void OnAppearing() {
            base.OnAppearing();
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();

            App.NavigationService.RemoveFromStack(this);
        }

        #region 

        ViewCell CreateProjectItemCell() {
            var grid = new Grid { Style = (Style)Resources["CellGridStyle"] };
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

            var headerFrame = new Frame { Style = (Style)Resources["HeaderFrameStyle"] };
            Grid.SetRow(headerFrame, 0);
            headerFrame.SetBinding(VisualElement.IsVisibleProperty, "GroupHeaderVisible");

            var headerLabel = new Label { Style = (Style)Resources["HeaderLabelStyle"] };
            headerLabel.SetBinding(Label.TextProperty, "SectionHeader");
            headerLabel.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextFontSize", source: MainListView));
            headerFrame.Content = headerLabel;
            grid.Children.Add(headerFrame);

            var frame = new Frame { Style = (Style)Resources["ItemFrameStyle"] };
            Grid.SetRow(frame, 1);
            frame.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

            var mainGrid = new Grid { Style = (Style)Resources["CellGridStyle"] };
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

            {
                var titleStack = new StackLayout();
                Grid.SetColumn(titleStack, 0);

                var titleLabel = new Label {
                    Style = (Style)Resources["ItemLabelStyle"],
                    Padding = 0,
                    Margin = 0
                };
                titleLabel.SetBinding(Label.TextProperty, "ProjectName");
                titleLabel.SetBinding(Label.TextColorProperty, "TextColor");
                titleLabel.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextFontSize", source: MainListView));
                titleStack.Children.Add(titleLabel);
                mainGrid.Children.Add(titleStack);
            }

            {
                var samplingStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetColumn(samplingStack, 1);
                samplingStack.SetBinding(VisualElement.IsVisibleProperty, "ShowSamplingNumber");

                var sampling1Label = new Label {
                    Style = (Style)Resources["ItemLabelStyle"],
                    Padding = 0,
                    TextColor = Color.Purple
                };
                sampling1Label.SetBinding(Label.TextProperty, "SamplingLabel");
                samplingStack.Children.Add(sampling1Label);
                mainGrid.Children.Add(samplingStack);
            }

            {
                var idStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetColumn(idStack, 2);

                var idTitleLabel = new Label {
                    Style = (Style)Resources["ItemLabelStyle"],
                    Text = "ID:",
                    Margin = new Thickness(-2, 0, 2, 0),
                    Padding = 0,
                    TextColor = Color.Black,
                };
                idStack.Children.Add(idTitleLabel);

                var idValueLabel = new Label {
                    Style = (Style)Resources["ItemLabelStyle"],
                    Padding = 0,
                    TextColor = Color.Black,
                };
                idValueLabel.SetBinding(Label.TextProperty, "Qqi_Id");
                idStack.Children.Add(idValueLabel);

                mainGrid.Children.Add(idStack);
            }

            frame.Content = mainGrid;
            grid.Children.Add(frame);

            return new ViewCell { View = grid };
        }

        List<Element> selectedQuestionnaire;
        public List<Element> SelectedQuestionnaire {
            get => selectedQuestionnaire;
            set {
                if (selectedQuestionnaire == value) {
                    return;
                }

                selectedQuestionnaire = value;
                var index = ((List<List<Element>>)(mainLayout.Children[0] as ListView).ItemsSource).IndexOf(value);
                var reloadQuestionnaire = ViewModel.LoadQuestionnaireList[index];
                ViewModel.SelectedQuestionnaire = reloadQuestionnaire;
                OnProjectItemEditing(reloadQuestionnaire);
                OnPropertyChanged(nameof(SelectedQuestionnaire));
            }
        }

        void OnProjectItemEditing(Models.Questionnaire questionnaire) {
            surveyingQuestionnaire = questionnaire;
            surveyingQuestionnaireDocument = ViewModel.LocalDbService.GetDocument<QuestionnaireDocument>(surveyingQuestionnaire.QuestionnaireId.ToString());
            GotoGroupQuestionPageAsync();
        }

        public async void GotoGroupQuestionPageAsync() {
            surveyingGroup = surveyingQuestionnaireDocument.Groups.First();

            BizRuleUtil.BindReferencedQuestionData(surveyingGroup.Questions, false);
            
            var page = new ItemChildDetailPage(surveyingQuestionnaireDocument.Groups, surveyingGroup, false) { itemCompleteAction = OnItemCompleted };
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
            _ = App.CurrentMasterNavPage.PushAsync(page);
        }

        void OnItemCompleted(QuestionnaireGroup group) {
            BizActionUtil.SaveQuestionnaireDocumentAsync(ViewModel.LocalDbService, group, this).ConfigureAwait(true);

            BizActionUtil.UploadQuestionnaireDocumentAsync(ViewModel.LocalDbService, surveyingQuestionnaireDocument, true);
        }

        void ExitFromGroupPageAsync(object sender, EventArgs e) {
            ViewModel.IsProjectListEnabled = true;
        }
        #endregion
    }
}
