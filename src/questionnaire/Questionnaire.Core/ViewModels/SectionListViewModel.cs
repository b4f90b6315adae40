/*
 * Shows a questionnaire's sections as a list and opens the question, edit, mass-update, search and
 * submit screens from taps, swipes, holds and a popup menu. Refresh subscribes to the model's
 * SectionsChanged event and starts a fetch. The handler fills or replaces ItemList on the main
 * thread, picks a column count and starts a 250 ms one-shot timer that reloads each cell's section
 * info from the document database. CanLoadData decides between repopulating the list and only
 * refreshing the cells it already has. Popup buttons are wired while the menu opens and unwired
 * when it closes. Init(ctrl) must run before any swipe command, since those commands reset swipes
 * on the stored list view.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Timers;

using Xamarin.Forms;
using Syncfusion.XForms.PopupLayout;
using XFormsListView = Syncfusion.ListView.XForms.SfListView;

using Questionnaire.Core.Interfaces;
using Questionnaire.Core.Models;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Util;

using Acr.UserDialogs;

namespace Questionnaire.Core.ViewModels
{
    /// <summary>
    /// Model is the CouchbaseContext handed to the base constructor. Dispose releases the cells and
    /// that model, so nothing on this view model should be used after it.
    /// </summary>
    public class SectionListViewModel : BaseViewModel<SectionModel<SectionCellModel>, CouchbaseContext>, IDisposable
    {

        /// <summary>
        /// Holds the menu that is currently shown. Each handler that dismisses it also sets it to
        /// null, so the null checks stop a second Dismiss on the same layout.
        /// </summary>
        SfPopupLayout PopupLayout;

        /// <summary>
        /// These fields are reassigned every time the popup template builds its content. The
        /// Opening and Closing handlers attach and detach their Clicked handlers so that each tap
        /// runs only one handler.
        /// </summary>
        Button BtnNRI;
        Button BtnHeader;
        Button BtnFailedItems;
        Button BtnIncomplete;
        Button BtnIncMandatory;
        Button BtnPhotos;
        Button BtnAllQuestions;
        Button BtnSearch;
        Button BtnSubmit;
        Button BtnCustomerSMS;

        /// <summary>
        /// Kept so that SectionViewModel_Saving can detach itself from the same instance after the
        /// first save.
        /// </summary>
        SectionUpdateViewModel SectionViewModel;

        double _sectionFontSize;
        double _listHeight;
        List<string> _sectionCategories;

        /// <summary>
        /// Every read of a command property builds a new Command. The item commands receive the
        /// bound SectionCellModel as their parameter.
        /// </summary>
        public ICommand MenuCommand
        {
            get
            {
                return new Command(DisplayMenu);
            }
        }

        public ICommand EditCommand
        {
            get
            {
                return new Command<SectionCellModel>((item) =>
                {
                    EditSection(item);
                });
            }
        }

        public ICommand ChangeNACommand
        {
            get
            {
                return new Command<SectionCellModel>((item) =>
                {
                    ChangeNASection(item);
                });
            }
        }

        public ICommand QuickAcceptCommand
        {
            get
            {
                // The async lambda lets the loading overlay stay up until the quick-accept work on
                // the background task has finished.
                return new Command<SectionCellModel>(async (item) =>
                {
                    await ProcessQuickAcceptSection(item);
                });
            }
        }

        public ICommand ItemTappedCommand
        {
            get
            {
                return new Command<SectionCellModel>((item) =>
                {
                    StartSection(item);
                });
            }
        }

        public ICommand ItemHoldingCommand
        {
            get
            {
                return new Command<SectionCellModel>((item) =>
                {
                    SectionMassUpdate(item);
                });
            }
        }

        public string ProjectName
        {
            get { return Model.UserSession.ProjectItem.ProjectName; }
        }

        public double TextFontSize
        {
            get { return Model.UserSession.UserCtx.TextFontSize; }
        }

        public double RowHeight
        {
            get { return Model.UserSession.UserCtx.RowHeight; }
        }

        /// <summary>
        /// Init() fills this value from the session's section font size.
        /// </summary>
        public double SectionFontSize
        {
            get
            {
                return _sectionFontSize;
            }
            set
            {
                SetProperty(ref _sectionFontSize, value);
                RaisePropertyChanged("SectionFontSize");
            }
        }

        public double ListHeight
        {
            get
            {
                return _listHeight;
            }
            set
            {
                SetProperty(ref _listHeight, value);
                RaisePropertyChanged("ListHeight");
            }
        }

        /// <summary>
        /// Starts at Constants.ListViewColumnsPortrait. After each list load, SetNumberOfColumns
        /// overwrites it.
        /// </summary>
        public int NumberOfColumns
        {
            get
            {
                return _numberOfColumns;
            }
            set
            {
                SetProperty(ref _numberOfColumns, value);
                RaisePropertyChanged("NumberOfColumns");
            }
        }

        public BaseQuery<SectionCellModel> Query { get; set; }

        public List<string> SectionCategories
        {
            get
            {
                return _sectionCategories;
            }
            set
            {
                SetProperty(ref _sectionCategories, value);
                RaisePropertyChanged("SectionCategories");
            }
        }

        /// <summary>
        /// Changing the category triggers a reload. A non-empty value becomes the query's category
        /// filter, the list is cleared and CanLoadData is set, so the next SectionsChanged refills
        /// the list instead of only updating cells. A null or empty value keeps the old filter but
        /// still calls Refresh, which then only updates the existing cells unless the project is
        /// flagged for a section refresh.
        /// </summary>
        public string SelectedCategory
        {
            get
            {
                return _selectedCategory;
            }
            set
            {
                SetProperty(ref _selectedCategory, value);

                // Detaching first keeps the handler from being attached twice when Refresh adds it
                // again.
                Model.SectionsChanged -= Model_SectionsChanged;

                if (!string.IsNullOrEmpty(value))
                {
                    ((SectionListQuery<SectionCellModel>)Query).SectionCategory = value;
                    ItemList.Clear();
                    CanLoadData = true;
                }
                // The refresh is started but not awaited, because a property setter cannot be
                // async.
                Refresh().GetAwaiter();
            }
        }

        public ObservableCollection<SectionCellModel> _itemList;
        public ObservableCollection<SectionCellModel> ItemList
        {
            get
            {
                return _itemList;
            }
            set
            {
                SetProperty(ref _itemList, value);
            }
        }

        /// <summary>
        /// SetNumberOfColumns uses this count to choose how many columns to show.
        /// </summary>
        public int ItemsCount
        {
            get
            {
                return ItemList.Count;
            }
        }

        public SectionCellModel _selectedSection;
        public SectionCellModel SelectedSection
        {
            get
            {
                return _selectedSection;
            }
            set
            {
                SetProperty(ref _selectedSection, value);
            }
        }

        public bool _hideNAQuestion;
        /// <summary>
        /// Passed into the question queries and QuestionViewModel so that the opened screens can
        /// leave out not-applicable questions.
        /// </summary>
        public bool HideNAQuestion
        {
            get
            {
                return _hideNAQuestion;
            }
            set
            {
                SetProperty(ref _hideNAQuestion, value);
            }
        }

        private XFormsListView MainListView { get; set; }

        Timer TheTimer = new Timer();

        /// <summary>
        /// The defaults apply until a load or a category change replaces them. AllQuestionQuery
        /// receives "ALL" as its category when no other category has been chosen.
        /// </summary>
        int _numberOfColumns = Constants.ListViewColumnsPortrait;
        string _selectedCategory = "ALL";

        /// <summary>
        /// Starts with an empty list so that the first SectionsChanged takes the branch that
        /// appends items.
        /// </summary>
        public SectionListViewModel(CouchbaseContext session, BaseQuery<SectionCellModel> query) : base(session)
        {
            Query = query;

            ItemList = new ObservableCollection<SectionCellModel>();
        }

        public void Init()
        {
            SectionFontSize = Model.UserSession.SectionFontSize;
        }

        /// <summary>
        /// In landscape, the session's custom column count is used when it is set. Otherwise each
        /// column holds up to 13 items: 30 items gives 3 columns (30 &gt; 26), 20 gives 2 and 13
        /// gives 1. Portrait allows 9 items per column and never more than 2 columns: 19 items
        /// gives 2, 18 gives 1.
        /// </summary>
        public void SetNumberOfColumns(bool isLandscapeMode)
        {
            if (isLandscapeMode)
            {
                if (Model.UserSession.CustomColumns)
                {
                    NumberOfColumns = Model.UserSession.SectionNumColumns;
                }
                else
                {
                    if (ItemsCount > 13 * 2)
                    {
                        NumberOfColumns = 3;
                    }
                    else if (ItemsCount > 13)
                    {
                        NumberOfColumns = 2;
                    }
                    else
                    {
                        NumberOfColumns = 1;
                    }
                }
            }
            else
            {
                if (ItemsCount > 9 * 2)
                {
                    NumberOfColumns = 2;
                }
                else
                {
                    NumberOfColumns = 1;
                }
            }
        }

        /// <summary>
        /// Must run before any swipe command, because those commands call ResetSwipe on the stored
        /// list view.
        /// </summary>
        public void Init(XFormsListView ctrl)
        {
            MainListView = ctrl;

            // The list height is the main page's height minus a fixed 170, read once at this
            // point.
            ListHeight = Application.Current.MainPage.Height - 170;

            // Categories are read from the document whose id is Constants.DocPrefix followed by
            // the questionnaire id.
            SectionCategories = Helpers.GetSectionCategories(Model.UserSession.DocDatabase, Constants.DocPrefix + Query.Qqi_Id);
        }

        /// <summary>
        /// When the project is flagged NeedToRefreshSections, the flag is cleared and CanLoadData
        /// is set, so exactly one load repopulates the list.
        /// </summary>
        public async Task Refresh()
        {
            if (Model.UserSession.ProjectItem.NeedToRefreshSections)
            {
                CanLoadData = true;
                Model.UserSession.ProjectItem.NeedToRefreshSections = false;
            }

            // The handler is attached before the fetch so that an event raised during the fetch is
            // not missed. The handler detaches itself afterwards, so every Refresh receives one
            // notification.
            Model.SectionsChanged += Model_SectionsChanged;
            await Model.FetchSectionsAsync(Query);
        }

        /// <summary>
        /// The list is bound to the UI, so all changes are queued onto the main thread. When
        /// CanLoadData is false, the existing cells only have their section info reloaded.
        /// </summary>
        void Model_SectionsChanged(object sender, CollectionEventArgs<SectionCellModel> args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (CanLoadData)
                {
                    // On the first load, items are appended one by one. The section last opened
                    // through StartSection is selected again when its Qsi_Id matches an item.
                    if (ItemList.Count == 0)
                    {
                        foreach (var item in args.Items)
                        {
                            ItemList.Add(item);

                            if (Model.UserSession.SelectedSection != null)
                            {
                                var result = ItemList.FirstOrDefault(x => x.Qsi_Id == Model.UserSession.SelectedSection.Qsi_Id);

                                if (result != null)
                                {
                                    SelectedSection = result;
                                }
                            }
                        }
                    }
                    else
                    {
                        // When the list already has items, a whole new collection is swapped in
                        // with one assignment and the selection is cleared.
                        ObservableCollection<SectionCellModel> items = new ObservableCollection<SectionCellModel>();

                        foreach (var item in args.Items)
                        {
                            items.Add(item);
                        }

                        ItemList = items;
                        SelectedSection = null;
                    }

                    // The portrait rule is always applied here, whatever the device's actual
                    // orientation.
                    SetNumberOfColumns(false);

                    // A new timer is created for each load. Its handler reloads section info 250
                    // ms later, after the list has been built. Clearing CanLoadData makes later
                    // events only update the cells.
                    TheTimer = new System.Timers.Timer();
                    TheTimer.Elapsed += new System.Timers.ElapsedEventHandler(TheTimer_Elapsed);
                    TheTimer.Interval = 250;
                    TheTimer.Start();
                    CanLoadData = false;
                }
                else
                {
                    // Update attribute
                    // NotApplicable
                    foreach (var item in ItemList)
                    {
                        // Each cell keeps its own NotApplicable flag, which is copied onto the
                        // freshly read section info before the change is raised.
                        var newData = Helpers.GetSectionItemInfo(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id, item.Qsi_Id);
                        newData.SetNotApplicable(item.NotApplicable);
                        item.SectionItem = newData;
                        item.RasiseSectionItemChanged();
                    }
                }
            });

            // This runs right away, before the queued main-thread work has run. Any later model
            // notification is ignored until Refresh attaches the handler again.
            Model.SectionsChanged -= Model_SectionsChanged;
        }

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread. Stopping and disposing the
        /// timer makes it fire once, and the reload of the cells is sent back to the main thread.
        /// </summary>
        void TheTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            TheTimer.Stop();
            TheTimer.Dispose();

            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var item in ItemList)
                {
                    item.SectionItem = Helpers.GetSectionItemInfo(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id, item.Qsi_Id);
                    item.SectionItem.SetNotApplicable(item.NotApplicable);
                    item.RasiseSectionItemChanged();
                }
            });
        }

        /// <summary>
        /// The session keeps the tapped section so that the list can select it again when it is
        /// refilled. The UpdateSectionNA subscription brings NA changes made on the question screen
        /// back to these cells.
        /// </summary>
        void StartSection(SectionCellModel item)
        {
            Model.UserSession.SelectedSection = item;

            var query = new SectionQuestionQuery(Model.UserSession, Query.Qqi_Id, item.Qsi_Id, HideNAQuestion);
            var viewModel = new QuestionViewModel(Model.UserSession, query, HideNAQuestion, false, false);
            viewModel.UpdateSectionNA += ViewModel_UpdateSectionNA;

            RequestNavigation(viewModel);
        }

        /// <summary>
        /// Each key is a section's Qsi_Id and each value is its new NA flag. Every key must match a
        /// cell in ItemList, because First throws InvalidOperationException when nothing matches.
        /// </summary>
        void ViewModel_UpdateSectionNA(object sender, EventArgs<Dictionary<long, bool>> e)
        {
            var sectionIds = e.Value;
            foreach (var item in sectionIds)
            {
                var section = ItemList.First(x => x.Qsi_Id == item.Key);
                section.SectionItem = Helpers.GetSectionItemInfo(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id, section.Qsi_Id);
                section.SectionItem.SetNotApplicable(item.Value);
                section.NotApplicable = item.Value;
                section.RasiseSectionItemChanged();
            }
        }

        /// <summary>
        /// The whole list and the held item are passed on, so the mass-update screen works on the
        /// same cell objects.
        /// </summary>
        void SectionMassUpdate(SectionCellModel item)
        {
            var viewModel = new SectionMassUpdateViewModel(ProjectName, Model, ItemList, item);
            RequestNavigation(viewModel);
        }

        #region Display Popup

        /// <summary>
        /// A new popup, 270 by 345, is built for every open and shown at (55, 80). Its buttons come
        /// from the template below.
        /// </summary>
        void DisplayMenu()
        {
            PopupLayout = Helpers.CreatePopupLayout(CreatePopupDataTemplate(), 270, 345);
            PopupLayout.Opening += PopupLayout_Opening;
            PopupLayout.Closing += PopupLayout_Closing;
            PopupLayout.Show(x: 55, y: 80);
        }

        void PopupLayout_Opening(object sender, Syncfusion.XForms.Core.CancelEventArgs e)
        {
            BtnNRI.Clicked += BtnNRI_Clicked;
            BtnHeader.Clicked += BtnHeader_Clicked;
            BtnFailedItems.Clicked += BtnFailedItems_Clicked;
            BtnIncomplete.Clicked += BtnIncomplete_Clicked;
            BtnIncMandatory.Clicked += BtnIncMandatory_Clicked;
            BtnPhotos.Clicked += BtnPhotos_Clicked;
            BtnAllQuestions.Clicked += BtnAllQuestions_Clicked;
            BtnSearch.Clicked += BtnSearch_Clicked;
            BtnSubmit.Clicked += BtnSubmit_Clicked;
            BtnCustomerSMS.Clicked += BtnCustomerSMS_Clicked;
        }

        void PopupLayout_Closing(object sender, Syncfusion.XForms.Core.CancelEventArgs e)
        {
            BtnNRI.Clicked -= BtnNRI_Clicked;
            BtnHeader.Clicked -= BtnHeader_Clicked;
            BtnFailedItems.Clicked -= BtnFailedItems_Clicked;
            BtnIncomplete.Clicked -= BtnIncomplete_Clicked;
            BtnIncMandatory.Clicked -= BtnIncMandatory_Clicked;
            BtnPhotos.Clicked -= BtnPhotos_Clicked;
            BtnAllQuestions.Clicked -= BtnAllQuestions_Clicked;
            BtnSearch.Clicked -= BtnSearch_Clicked;
            BtnSubmit.Clicked -= BtnSubmit_Clicked;
            BtnCustomerSMS.Clicked -= BtnCustomerSMS_Clicked;
        }

        /// <summary>
        /// Each time the template builds its content, it creates fresh buttons and overwrites the
        /// button fields. The Opening and Closing handlers then work on these new buttons.
        /// </summary>
        DataTemplate CreatePopupDataTemplate()
        {
            return new DataTemplate(() =>
            {
                StackLayout stackLayout = Helpers.CreatePopupStackLayout();

                BtnNRI = Helpers.CreatePopupButton("NRI");
                stackLayout.Children.Add(BtnNRI);

                BtnHeader = Helpers.CreatePopupButton("Header");
                stackLayout.Children.Add(BtnHeader);

                BtnFailedItems = Helpers.CreatePopupButton("Failed Items");
                stackLayout.Children.Add(BtnFailedItems);

                BtnIncomplete = Helpers.CreatePopupButton("Incomplete");
                stackLayout.Children.Add(BtnIncomplete);

                BtnIncMandatory = Helpers.CreatePopupButton("Inc Mandatory");
                stackLayout.Children.Add(BtnIncMandatory);

                BtnPhotos = Helpers.CreatePopupButton("Photos");
                stackLayout.Children.Add(BtnPhotos);

                BtnAllQuestions = Helpers.CreatePopupButton("All Questions");
                stackLayout.Children.Add(BtnAllQuestions);

                BtnSearch = Helpers.CreatePopupButton("Search");
                stackLayout.Children.Add(BtnSearch);

                BtnSubmit = Helpers.CreatePopupButton("Submit");
                stackLayout.Children.Add(BtnSubmit);

                BtnCustomerSMS = Helpers.CreatePopupButton("Customer SMS");
                stackLayout.Children.Add(BtnCustomerSMS);

                return stackLayout;
            });
        }

        /// <summary>
        /// Two answers are read by fixed question ids. The second answer is used as the only SMS
        /// recipient, and the message includes the project name.
        /// </summary>
        void BtnCustomerSMS_Clicked(object sender, EventArgs e)
        {
            if (PopupLayout != null)
            {
                PopupLayout.Dismiss();
                PopupLayout = null;
            }

            string Name = Helpers.GetQuestionAnswerData(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id, 948);
            string Superintendent = Helpers.GetQuestionAnswerData(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id, 1340);

            Helpers.SendSMS(new string[] { Superintendent },
                "superintendent" +
                ", I am going to " +
                Model.UserSession.ProjectItem.ProjectName);
        }

        void HidePopup()
        {
            if (PopupLayout != null)
            {
                PopupLayout.Dismiss();
                PopupLayout = null;
            }
        }

        /// <summary>
        /// Clearing SelectedSection means the section list will not select an item again after
        /// returning. The view title is set before the question screen is created.
        /// </summary>
        void BtnNRI_Clicked(object sender, EventArgs e)
        {
            HidePopup();

            Model.UserSession.SelectedSection = null;
            Model.UserSession.ProjectItem.ViewTitle = "NRI";

            var query = new SectionQuestionQuery(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id, Constants.NRISectionInstanceId, HideNAQuestion);
            RequestNavigation(new QuestionViewModel(Model.UserSession, query, false, false, false));
        }

        void BtnHeader_Clicked(object sender, EventArgs e)
        {
            HidePopup();

            Model.UserSession.SelectedSection = null;
            Model.UserSession.ProjectItem.ViewTitle = "Header Information";

            var query = new SectionQuestionQuery(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id, Model.UserSession.ProjectItem.HeaderSectionId, HideNAQuestion);
            RequestNavigation(new QuestionViewModel(Model.UserSession, query, false, false, false));
        }

        /// <summary>
        /// This is the only menu question view that passes true as the last QuestionViewModel
        /// argument, and the failed-question query gets an empty string.
        /// </summary>
        void BtnFailedItems_Clicked(object sender, EventArgs e)
        {
            HidePopup();

            Model.UserSession.SelectedSection = null;
            Model.UserSession.ProjectItem.ViewTitle = "Failed Items";

            var query = new FailedQuestionQuery(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id, "");
            RequestNavigation(new QuestionViewModel(Model.UserSession, query, false, false, true));
        }

        void BtnIncomplete_Clicked(object sender, EventArgs e)
        {
            if (PopupLayout != null)
            {
                PopupLayout.Dismiss();
                PopupLayout = null;
            }

            Model.UserSession.SelectedSection = null;
            Model.UserSession.ProjectItem.ViewTitle = "Incomplete Question(s)";

            var query = new IncompleteQuestionQuery(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id);
            RequestNavigation(new QuestionViewModel(Model.UserSession, query, false, false, false));
        }

        void BtnIncMandatory_Clicked(object sender, EventArgs e)
        {
            if (PopupLayout != null)
            {
                PopupLayout.Dismiss();
                PopupLayout = null;
            }

            Model.UserSession.SelectedSection = null;
            Model.UserSession.ProjectItem.ViewTitle = "Incomplete Mandatory Question(s)";

            var query = new IncompleteMandatoryQuestionQuery(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id);
            RequestNavigation(new QuestionViewModel(Model.UserSession, query, false, false, false));

        }

        void BtnPhotos_Clicked(object sender, EventArgs e)
        {
            if (PopupLayout != null)
            {
                PopupLayout.Dismiss();
                PopupLayout = null;
            }

            Model.UserSession.SelectedSection = null;
            Model.UserSession.ProjectItem.ViewTitle = "Attachment(s)";

            var query = new FileQuestionQuery(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id);
            RequestNavigation(new QuestionViewModel(Model.UserSession, query, false, false, false));
        }

        /// <summary>
        /// Passes on the current category, so the all-questions screen uses the same filter as the
        /// list.
        /// </summary>
        void BtnAllQuestions_Clicked(object sender, EventArgs e)
        {
            if (PopupLayout != null)
            {
                PopupLayout.Dismiss();
                PopupLayout = null;
            }

            Model.UserSession.SelectedSection = null;
            Model.UserSession.ProjectItem.ViewTitle = "All Questions";

            var query = new AllQuestionQuery(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id, HideNAQuestion);
            query.SectionCategory = SelectedCategory;
            RequestNavigation(new QuestionInteractiveViewModel(Model.UserSession, query, false));
        }

        void BtnSearch_Clicked(object sender, EventArgs e)
        {
            if (PopupLayout != null)
            {
                PopupLayout.Dismiss();
                PopupLayout = null;
            }


            RequestNavigation(new SearchViewModel(Model.UserSession));
        }

        /// <summary>
        /// The failed questions are stored on the project before any navigation. When answer
        /// verification is on and mandatory questions are still open, the user is sent to the
        /// incomplete-mandatory list, whose handler also closes the popup.
        /// </summary>
        void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            var inquiry = Helpers.ProcessQuestionsInquiry(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem);
            Model.UserSession.ProjectItem.FailedQuestions = inquiry.FailedQuestions;

            if (!Model.UserSession.ProjectItem.VerifyAllAnswers || inquiry.ManadatoryQuestionsCompleted)
            {
                if (PopupLayout != null)
                {
                    PopupLayout.Dismiss();
                    PopupLayout = null;
                }
                RequestNavigation(new SubmitViewModel(Model.UserSession, false));
            }
            else
            {
                BtnIncMandatory_Clicked(sender, e);
            }
        }

        #endregion

        #region Item Command Handler

        /// <summary>
        /// Toggles the flag and saves the cell first, then copies the new flag into the cell's
        /// section info and raises the change, so the row shows the saved state. At the end the
        /// open swipe is closed.
        /// </summary>
        void ChangeNASection(SectionCellModel item)
        {
            item.NotApplicable = !item.NotApplicable;
            Model.Save(item);

            var data = item.SectionItem;
            data.SetNotApplicable(item.NotApplicable);
            item.SectionItem = data;

            item.RasiseSectionItemChanged();

            MainListView.ResetSwipe(true);
        }

        /// <summary>
        /// The quick-accept work runs on a background task while a blocking loading dialog is
        /// shown. Afterwards the swipe is reset on the UI side.
        /// </summary>
        async Task ProcessQuickAcceptSection(SectionCellModel item)
        {
            UserDialogs.Instance.ShowLoading("Please wait while the system setting quick accept value for questions!", MaskType.Black);

            await Task.Run(() => Model.ProcessQuickAccept(item));

            UserDialogs.Instance.HideLoading();

            MainListView.ResetSwipe(true);
        }

        /// <summary>
        /// The reference is stored so that the Saving handler can detach from the same instance.
        /// The empty string is passed as RequestNavigation's second argument.
        /// </summary>
        void EditSection(SectionCellModel item)
        {
            SectionViewModel = new SectionUpdateViewModel(Model.UserSession, item, false);
            SectionViewModel.Saving += SectionViewModel_Saving;

            RequestNavigation(SectionViewModel, string.Empty);
        }

        /// <summary>
        /// Applies the edited NA flag to the section info, refreshes the row, saves and closes the
        /// swipe. It then detaches itself, so each edit screen saves through this handler only
        /// once.
        /// </summary>
        void SectionViewModel_Saving(object sender, EventArgs<SectionCellModel> e)
        {
            var item = e.Value;
            item.SectionItem.SetNotApplicable(item.NotApplicable);
            item.RasiseSectionItemChanged();

            Model.Save(item);

            MainListView.ResetSwipe(true);

            SectionViewModel.Saving -= SectionViewModel_Saving;
        }

        #endregion

        /// <summary>
        /// Disposes every cell, then drops the references and disposes the model before forcing a
        /// collection. Because ItemList, Query and MainListView are null afterwards, no other
        /// member should be called after this.
        /// </summary>
        public void Dispose()
        {
            if (ItemList != null)
            {
                foreach (var item in ItemList)
                {
                    item.Dispose();
                }
            }

            TheTimer = null;
            Query = null;
            MainListView = null;
            ItemList = null;
            SectionViewModel = null;
            Model.Dispose();

            GC.Collect();
        }
    }
}
