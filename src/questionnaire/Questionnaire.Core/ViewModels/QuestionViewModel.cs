/*
 * Runs the question list screen of an inspection. Refresh fetches QuestionCellModel rows through
 * QuestionQuery into QuestionList, and each row's QuestionCellDataChanged event saves that row
 * through Model.Save. The same call hooks the events the model raises, such as N/A propagation,
 * formula and expression values, value warnings and section N/A changes, and applies them to the
 * loaded rows, usually on the main thread. Per-row commands open supporting view models through
 * RequestNavigation and write the results back into the row from their Selected or Saving
 * callbacks. The swipe actions call MainListView.ResetSwipe, so Init(SfListView) must run before
 * them. Dispose unhooks every row and releases the model.
 */
using Acr.UserDialogs;
using Plugin.Media.Abstractions;
using Questionnaire.Core.Helper;
using Questionnaire.Core;
using Questionnaire.Core.Interface;
using Questionnaire.Core.Models;
using Questionnaire.Core.Util;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Questionnaire.Core.ViewModels
{
    /// <summary>
    /// The base class is built from the CouchbaseContext passed to the constructor. It provides
    /// Model, whose UserSession carries the project, the selected section and the document database
    /// used throughout this class.
    /// </summary>
    public class QuestionViewModel : BaseViewModel<QuestionModel<QuestionCellModel>, CouchbaseContext>, IDisposable
    {
        /// <summary>
        /// These backing fields feed the three toggle properties below. The constructor writes
        /// _showCommentItemSwitch directly, so the initial value is stored without the Refresh that
        /// the property setter would start.
        /// </summary>
        private bool _showCommentItemSwitch = false;
        private bool _showCommentItem = false;
        private bool _sortByTrade = false;
        /// <summary>
        /// The query that Refresh hands to Model.FetchQuestionsAsync. SearchQuestionsAsync replaces
        /// it with a search query, its Qqi_Id scopes the lookup queries built by the navigation
        /// methods, and Dispose sets it to null.
        /// </summary>
        public BaseQuery<QuestionCellModel> QuestionQuery { get; set; }
        /// <summary>
        /// Carries a map from section id to its new N/A flag. ChangeTargetNASections raises it for
        /// every listed section, while ChangeNAForSections raises it only for sections whose save
        /// reported a change, and only when there is at least one.
        /// </summary>
        public event EventHandler<EventArgs<Dictionary<long,bool>>> UpdateSectionNA;

        /// <summary>
        /// Each command getter builds a new Command every time it is read. The typed commands
        /// expect the bound QuestionCellModel row as their CommandParameter.
        /// </summary>
        public ICommand ChangeNACommand
        {
            get
            {
                return new Command<QuestionCellModel>((item)=>
                {
                    ChangeNAQuestion(item);
                });
            }
        }

        public ICommand RemoveCommentAndPhotoCommand
        {
            get
            {
                return new Command<QuestionCellModel>((item) =>
                {
                    RemoveCommentAndPhoto(item);
                });
            }
        }

        /// <summary>
        /// The async lambda makes the command's handler async void, so the command returns to the
        /// caller before the quick-accept work ends.
        /// </summary>
        public ICommand QuickAcceptCommand
        {
            get
            {
                return new Command<QuestionCellModel>(async (item) =>
                {
                    await ProcessQuickAcceptQuestion(item);
                });
            }
        }

        public ICommand FailedInspectionCommand
        {
            get
            {
                return new Command<QuestionCellModel>((item) =>
                {
                    ChangeFailedInspectionQuestion(item);
                });
            }
        }

        public ICommand PassToFutureCommand
        {
            get
            {
                return new Command<QuestionCellModel>((item) =>
                {
                    ChangePassToFutureQuestion(item);
                });
            }
        }

        /// <summary>
        /// Applies quick-accept values to every loaded row at once. QuickAcceptCommand, by
        /// contrast, handles a single swiped row.
        /// </summary>
        public ICommand QuickAcceptValueCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await QuickAcceptValueAsync();
                });
            }
        }

        public ICommand SectionMenuCommand
        {
            get
            {
                return new Command(SectionMenu);
            }
        }

        public ICommand GotoCanvasViewCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    (param) =>
                    {
                        GotoCanvasView(param);
                    });
            }
        }

        public ICommand GotoCanvasCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    (param) =>
                    {
                        GotoCanvas(param);
                    });
            }
        }

        public ICommand GotoGridCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    (param) =>
                    {
                        GotoGrid(param);
                    });
            }
        }

        public ICommand GotoPdfCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    (param) =>
                    {
                        GotoPdf(param);
                    });
            }
        }

        public ICommand GetOriginalFormCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    (param) =>
                    {
                        GetOriginalForm(param);
                    });
            }
        }

        public ICommand GotoNotesCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    (param) =>
                    {
                        GotoNotes(param);
                    });
            }
        }

        public ICommand GotoImageCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    (param) =>
                    {
                        GotoImage(param);
                    });
            }
        }

        public ICommand QuickPhotoCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    (param) =>
                    {
                        QuickPhoto(param);
                    });
            }
        }

        public ICommand GotoFailedReasonCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    (param) =>
                    {
                        GotoFailedReason(param);
                    });
            }
        }

        public ICommand ShowDropdownCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    (param) =>
                    {
                        ShowDropdown(param);
                    });
            }
        }

        public ICommand ShowMultiSelectCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    (param) =>
                    {
                        ShowMultiSelect(param);
                    });
            }
        }

        public ICommand ShowTimestampCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    (param) =>
                    {
                        ShowTimestamp(param);
                    });
            }
        }

        public ICommand SetTimeCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    (param) =>
                    {
                        SetTime(param);
                    });
            }
        }

        public ICommand QuestionLabelCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    (param) =>
                    {
                        GotoQuestionLabel(param);
                    });
            }
        }

        public ICommand SearchQuestionsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await SearchQuestionsAsync();
                });
            }
        }

        public ICommand EntryFocusedCommand
        {
            get
            {
                return new Command(EntryFocused);
            }
        }

        public ICommand EntryUnfocusedCommand
        {
            get
            {
                return new Command(EntryUnfocused);
            }
        }

        public ICommand ExpandQuestionsCommand
        {
            get
            {
                return new Command(ExpandQuestions);
            }
        }

        public ICommand CollapseQuestionsCommand
        {
            get
            {
                return new Command(CollapseQuestions);
            }
        }

        /// <summary>
        /// The method behind this command runs synchronously, so nothing is awaited here.
        /// </summary>
        public ICommand ClearSignatureCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    (param) =>
                    {
                        ClearSignatureAsync(param);
                    });
            }
        }

        public ICommand UploadSignatureCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    async(param) =>
                    {
                        await UploadSignatureAsync(param);
                    });
            }
        }

        public ICommand TakeSignatureCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    async (param) =>
                    {
                        await TakeSignatureAsync(param);
                    });
            }
        }

        public ICommand SignDigitalSignatureCommand
        {
            get
            {
                return new Command<QuestionCellModel>(
                    (param) =>
                    {
                        SignDigitalSignatureAsync(param);
                    });
            }
        }

        /// <summary>
        /// Reads straight through the session, so it needs UserSession.ProjectItem to be set.
        /// </summary>
        public string ProjectName
        {
            get
            {
                return Model.UserSession.ProjectItem.ProjectName;
            }
        }
        /// <summary>
        /// When true, a row that becomes N/A is removed from QuestionList. This happens both when
        /// the user toggles it in ChangeNAQuestion and when the model raises SetQuestionNA.
        /// </summary>
        public bool HideNAQuestion { get; set; }

        public bool ShowCommentItemSwitch
        {
            get { return _showCommentItemSwitch; }
            // Stores the value, sets CanLoadData, and starts Refresh without waiting for it. The
            // sort key is "party" when SortByTrade is on and empty otherwise.
            set {
                SetProperty(ref _showCommentItemSwitch, value);

                CanLoadData = true;
                Refresh(_sortByTrade == true ? "party" : "").GetAwaiter();
            }
        }

        public bool ShowCommentItem
        {
            get { return _showCommentItem; }
            // The new value takes effect through Refresh, which copies _showCommentItem into
            // QuestionQuery.ShowCommentItem before fetching.
            set {
                SetProperty(ref _showCommentItem, value);

                CanLoadData = true;
                Refresh(_sortByTrade == true ? "party" : "").GetAwaiter();
            }
        }

        public bool SortByTrade
        {
            get { return _sortByTrade; }
            // Setting true starts Refresh("party"), which sets QuestionQuery.SortedBy to "party".
            // Setting false refetches with an empty sort key.
            set {
                SetProperty(ref _sortByTrade, value);

                CanLoadData = true;
                Refresh(_sortByTrade == true ? "party" : "").GetAwaiter();
            }
        }

        private QuestionCellModel _selectedItem;
        public QuestionCellModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetProperty(ref _selectedItem, value);
                RaisePropertyChanged("SelectedItem");
            }
        }

        private string _searchText = "";
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                SetProperty(ref _searchText, value);
            }
        }

        /// <summary>
        /// False only when the project is both Complete and IsReceivedByMonitor. A complete project
        /// that has not yet been received stays editable.
        /// </summary>
        public bool IsControlEnabled
        {
            get
            {
                return !Model.UserSession.ProjectItem.Complete || !Model.UserSession.ProjectItem.IsReceivedByMonitor;
            }
        }

        public ObservableCollection<QuestionCellModel> QuestionList { get; } = new ObservableCollection<QuestionCellModel>();
        public bool HasTooManyImages { get; set; }
        /// <summary>
        /// The text is built from Constants.MaxImagesPerQuestion. For a limit of 10 it reads
        /// "Questions have more than 10 images".
        /// </summary>
        public string TooManyImagesLabel
        {
            get
            {
                return "Questions have more than " + Constants.MaxImagesPerQuestion.ToString() + " images";
            }
        }

        public string _sectionName = string.Empty;
        public string SectionName
        {
            get { return _sectionName; }
            set { SetProperty(ref _sectionName, value); }
        }

        public string _sectionSuffix = string.Empty;
        public string SectionSuffix
        {
            get { return _sectionSuffix; }
            set
            {
                SetProperty(ref _sectionSuffix, value);
                RaisePropertyChanged("SectionSuffix");
            }
        }

        /// <summary>
        /// When no section is selected, the screen shows the project's ViewTitle instead of a
        /// section name (see Init), and the section fields are hidden.
        /// </summary>
        public bool SectionEntryVisible
        {
            get
            {
                return Model.UserSession.SelectedSection != null;
            }
        }

        private MediaInfo _selectedImage;
        public MediaInfo SelectedImage
        {
            get { return _selectedImage; }
            set { SetProperty(ref _selectedImage, value); }
        }

        private MediaInfo _selectedPdf;
        public MediaInfo SelectedPdf
        {
            get { return _selectedPdf; }
            set { SetProperty(ref _selectedPdf, value); }
        }

        /// <summary>
        /// Fixed at construction. When true, CanLoadData starts false, so no rows load until
        /// SearchQuestionsAsync supplies a search query.
        /// </summary>
        public bool DisplaySearch { get; }

        /// <summary>
        /// Assigned only by Init(SfListView) and null until then. ResetSwipe and ScrollTo in the
        /// swipe and menu handlers rely on it.
        /// </summary>
        private SfListView MainListView { get; set; }
        /// <summary>
        /// Assigned only by GotoNotes and set to null in Dispose.
        /// </summary>
        private LookupCommentQuery<LookupCommentCellModel> LookupComment;
        private FailedReasonListQuery<FailedReasonListCellModel> FailedReasons;
        /// <summary>
        /// hideNAQuestion, displaySearch and showCommentItemSwitch are stored as given.
        /// displaySearch also decides whether the first Refresh is allowed to fetch.
        /// </summary>
        public QuestionViewModel(CouchbaseContext session,  BaseQuery<QuestionCellModel> query, 
            bool hideNAQuestion, bool displaySearch = false, bool showCommentItemSwitch = false)
            : base(session)
        {
            QuestionQuery = query;
            CanLoadData = displaySearch ? false : true;
            DisplaySearch = displaySearch;
            _showCommentItemSwitch = showCommentItemSwitch;
            HideNAQuestion = hideNAQuestion;
        }

        /// <summary>
        /// Fills the header fields on a background thread. With no selected section it uses the
        /// project's ViewTitle and leaves SectionSuffix empty; otherwise it copies the section's
        /// name and suffix.
        /// </summary>
        public void Init()
        {
            Task.Run(() =>
            {
                if (Model.UserSession.SelectedSection == null)
                {
                    SectionName = Model.UserSession.ProjectItem.ViewTitle;
                    return;
                }
                SectionName = Model.UserSession.SelectedSection.SectionName;
                SectionSuffix = Model.UserSession.SelectedSection.SectionSuffix;
            });
        }
        public void Init(SfListView ctrl)
        {
            MainListView = ctrl;
        }

        /// <summary>
        /// Copies the edited name and suffix into the selected section, loads its SectionItemInfo
        /// from the document database and applies the section's NotApplicable flag to it. It then
        /// saves the section through a new SectionModel, attaches the info and raises the section's
        /// change notification so bound views update. It does nothing when no section is selected.
        /// </summary>
        public void UpdateSecitonInfo()
        {
            if (Model.UserSession.SelectedSection == null)
            {
                return;
            }
            
            Model.UserSession.SelectedSection.SectionName = SectionName;
            Model.UserSession.SelectedSection.SectionSuffix = SectionSuffix;


            SectionItemInfo info = Helpers.GetSectionItemInfo(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id, Model.UserSession.SelectedSection.Qsi_Id);
            info.SetNotApplicable(Model.UserSession.SelectedSection.NotApplicable);
            SectionModel<SectionCellModel> model = new SectionModel<SectionCellModel>(Model.UserSession);
            model.Save(Model.UserSession.SelectedSection);


            Model.UserSession.SelectedSection.SectionItem = info;
            Model.UserSession.SelectedSection.RasiseSectionItemChanged();
        }

        /// <summary>
        /// Does the same save as UpdateSecitonInfo but leaves the section item info and its change
        /// notification alone.
        /// </summary>
        public void UpdateSecitonName()
        {
            if (Model.UserSession.SelectedSection == null)
            {
                return;
            }

            Model.UserSession.SelectedSection.SectionName = SectionName;
            Model.UserSession.SelectedSection.SectionSuffix = SectionSuffix;

            SectionModel<SectionCellModel> model = new SectionModel<SectionCellModel>(Model.UserSession);
            model.Save(Model.UserSession.SelectedSection);
        }

        /// <summary>
        /// In too-many-images mode the SearchText is ignored and "TooManyImages" is used as the
        /// search term. Otherwise, blank or whitespace-only text returns without changing anything.
        /// A successful call replaces QuestionQuery, so later sort or comment toggles refresh
        /// within the search results.
        /// </summary>
        public async Task SearchQuestionsAsync()
        {
            if(HasTooManyImages == true)
            {
                QuestionQuery = new SearchQuestionQuery(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id, "TooManyImages");
            }
            else
            {
                if(string.IsNullOrEmpty(SearchText.Trim()))
                {
                    return;
                }

                QuestionQuery = new SearchQuestionQuery(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id, SearchText);
            }

            CanLoadData = true;
            // Passes an empty sort key, so SortByTrade is not applied to this fetch.
            await Refresh("");
        }

        /// <summary>
        /// Attached to each row's QuestionCellDataChanged event, where the sender is the edited
        /// row, which is then persisted.
        /// </summary>
        private void Question_DataChanged(object sender, EventArgs e)
        {
            Model.Save((QuestionCellModel)sender);
        }

        /// <summary>
        /// Works in two steps, both gated by CanLoadData: first it replaces the model's event
        /// handlers, then it clears and refetches QuestionList. At the end it resets CanLoadData to
        /// false, so a later call does nothing unless a setter or a search sets the flag again.
        /// </summary>
        public async Task Refresh(string sortedBy = "")
        {
            if (CanLoadData == true)
            {
                // Clearing first keeps handlers from an earlier Refresh from stacking, which would
                // otherwise apply each event more than once.
                Model.ClearEvents();
                Model.Error += delegate (object sender, Core.Helper.EventArgs<string> args)
                {
                    Device.BeginInvokeOnMainThread(new Action(() =>
                    {
                        Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Please contact IT for this error:\n\n " + args.Value, "Error", null);
                    }));
                };

                // The fetch adds each row through this handler on the main thread. The save hook
                // is attached only while the project is not Complete, so edits in a completed
                // project are not saved through Question_DataChanged. DisableIncomingEvent is
                // cleared only after the add, so the row starts reporting changes once it is in
                // the list.
                Model.NewItemAdded += (object sender, QuestionCellModel args) =>
                {
                    Device.BeginInvokeOnMainThread(new Action(() =>
                    {
                        if (Model.UserSession.ProjectItem.Complete == false)
                        {
                            args.QuestionCellDataChanged += Question_DataChanged;
                        }

                        QuestionList.Add(args);
                        args.DisableIncomingEvent = false;
                    }));
                };

                Model.SetQuestionNA += delegate (object sender, QuestionNAEventArgs args)
                {
                    Device.BeginInvokeOnMainThread(new Action(() =>
                    {
                        QuestionCellModel targetItem = QuestionList.FirstOrDefault(x => x.Qqii_Id == args.Qqii_Id);
                        if(targetItem != null)
                        {
                            // Bracketing the assignment with DisableIncomingEvent stops this
                            // model-driven change from being reported back as a user edit.
                            targetItem.DisableIncomingEvent = true;
                            targetItem.NotApplicable = args.IsNA;
                            targetItem.DisableIncomingEvent = false;
                            if(targetItem.NotApplicable && HideNAQuestion)
                            {
                                QuestionList.Remove(targetItem);
                            }
                        }
                    }));
                };

                // Unlike the other handlers, this one does not marshal to the main thread; it
                // updates the row on whatever thread raised the event.
                Model.SetQuestionValue += delegate (object sender, QuestionValueEventArgs args)
                {
                    QuestionCellModel targetItem = QuestionList.FirstOrDefault(x => x.Qqii_Id == args.Qqii_Id);
                    if (targetItem != null)
                    {
                        targetItem.DisableIncomingEvent = true;
                        targetItem.SetAnswerAutomatically(args.Value, true);
                        targetItem.DisableIncomingEvent = false;
                    }
                };

                // Builds the warning text for the listed question ids from the document database
                // on a background thread, then shows it in an alert.
                Model.ValueSetValueWarning += delegate (object sender, EventArgs<List<long>> args)
                {
                    Task.Run(() =>
                    {
                        string msg = Helpers.GetSetValueToValueWarning(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id, args.Value);
                        Acr.UserDialogs.UserDialogs.Instance.Alert(msg, "Warning!", "OK");
                    });
                };

                // If the target row is loaded, its FloatValue is set silently and then UpdateData
                // runs once. If the row is not in QuestionList, for example because it was
                // filtered out, hidden as N/A or belongs to another section, the question is
                // flagged so the dependency runs when it is next loaded (see the
                // CallDependencyOnLoad loop below).
                Model.SetFormulaQuestion += delegate (object sender, FormulaQuestionEventArgs args)
                {
                    Device.BeginInvokeOnMainThread(new Action(() =>
                    {
                        QuestionCellModel item = QuestionList.FirstOrDefault(x => x.Qqii_Id == args.Qqii_Id);
                        if (item == null)
                        {
                            Model.SetQuestionToCallDependencyOnLoad(Model.UserSession.ProjectItem.ProjectDocId, Model.UserSession.DocDatabase, args.Qqii_Id);
                            return;
                        }

                        item.DisableIncomingEvent = true;
                        item.FloatValue = args.Value;
                        item.DisableIncomingEvent = false;
                        item.UpdateData();
                    }));
                };

                // Works like SetFormulaQuestion but writes TextValue. For a row that is not
                // loaded, it also writes the failed-inspection state for that question straight to
                // the database using the computed value.
                Model.SetDynamicExpressionQuestion += delegate (object sender, DynamicExpressionQuestionEventArgs args)
                {
                    Device.BeginInvokeOnMainThread(new Action(() =>
                    {
                        QuestionCellModel item = QuestionList.FirstOrDefault(x => x.Qqii_Id == args.Qqii_Id);
                        if (item == null)
                        {
                            Model.SetQuestionToCallDependencyOnLoad(Model.UserSession.ProjectItem.ProjectDocId, Model.UserSession.DocDatabase, args.Qqii_Id);
                            Helpers.SetFailedInspectionForQuestion(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id, args.Qqii_Id, args.Value);
                            return;
                        }

                        item.DisableIncomingEvent = true;
                        item.TextValue = args.Value;
                        item.DisableIncomingEvent = false;
                        item.UpdateData();
                    }));
                };

                // Section N/A changes driven by the model are saved by ChangeNAForSections, which
                // also notifies UpdateSectionNA subscribers.
                Model.SectionToNA_Added += delegate (object sender, EventArgs<List<long>> args)
                {
                    ChangeNAForSections(args.Value, true);
                };

                Model.SectionToNA_Removed += delegate (object sender, EventArgs<List<long>> args)
                {
                    ChangeNAForSections(args.Value, false);
                };
            }

            if (CanLoadData == true)
            {
                // Unhooking before Clear ensures that rows leaving the list no longer save through
                // this view model.
                ClearQuestionCellDataChangedEvent();
                QuestionList.Clear();

                if (QuestionQuery != null)
                {
                    // The sort key and comment filter are applied to the query before the fetch so
                    // the new rows reflect them.
                    QuestionQuery.SortedBy = sortedBy;
                    QuestionQuery.ShowCommentItem = _showCommentItem;

                    await Model.FetchQuestionsAsync(QuestionQuery);                    

                    // Rows flagged for deferred dependency work, set for example by the
                    // SetFormulaQuestion handler while the row was absent, get UpdateData now that
                    // they are loaded.
                    foreach(QuestionCellModel item in QuestionList)
                    {
                        if(item.CallDependencyOnLoad)
                        {
                            item.UpdateData();
                        }
                    }
                }

                CanLoadData = false;
            }
        }

        private void ClearQuestionCellDataChangedEvent()
        {
            foreach (QuestionCellModel item in QuestionList)
            {
                item.QuestionCellDataChanged -= Question_DataChanged;
            }
        }

        /// <summary>
        /// Opens the supplement screen for a row with lookup-comment and failed-reason queries for
        /// the current questionnaire, passing 0 as the screen argument. GotoImage, QuickPhoto and
        /// GotoFailedReason build the same view model with 1, 1 with true, and 3. Only this method
        /// keeps its queries in fields.
        /// </summary>
        private void GotoNotes(QuestionCellModel item)
        {
            LookupComment = new LookupCommentQuery<LookupCommentCellModel>(Model.UserSession, QuestionQuery.Qqi_Id);
            FailedReasons = new FailedReasonListQuery<FailedReasonListCellModel>(Model.UserSession, QuestionQuery.Qqi_Id);

            QuestionSupplementViewModel model = new QuestionSupplementViewModel(Model.UserSession, LookupComment, FailedReasons, item, 0, false);

            RequestNavigation(model);
        }

        private void GotoImage(QuestionCellModel item)
        {
            QuestionSupplementViewModel model = new QuestionSupplementViewModel(
                Model.UserSession, 
                new LookupCommentQuery<LookupCommentCellModel>(Model.UserSession, QuestionQuery.Qqi_Id), 
                new FailedReasonListQuery<FailedReasonListCellModel>(Model.UserSession, QuestionQuery.Qqi_Id), 
                item, 1, false);

            RequestNavigation(model);
        }

        private void QuickPhoto(QuestionCellModel item)
        {
            QuestionSupplementViewModel model = new QuestionSupplementViewModel(Model.UserSession, 
                new LookupCommentQuery<LookupCommentCellModel>(Model.UserSession, QuestionQuery.Qqi_Id),
                new FailedReasonListQuery<FailedReasonListCellModel>(Model.UserSession, QuestionQuery.Qqi_Id),
                item, 1, true);

            RequestNavigation(model);
        }

        private void GotoFailedReason(QuestionCellModel item)
        {
            QuestionSupplementViewModel model = new QuestionSupplementViewModel(
                Model.UserSession,
                new LookupCommentQuery<LookupCommentCellModel>(Model.UserSession, QuestionQuery.Qqi_Id),
                new FailedReasonListQuery<FailedReasonListCellModel>(Model.UserSession, QuestionQuery.Qqi_Id),
                item, 3, false);

            RequestNavigation(model);
        }


        /// <summary>
        /// Toggles the row's expanded state; ExpandQuestions and CollapseQuestions set it for every
        /// row.
        /// </summary>
        private void GotoQuestionLabel(QuestionCellModel item)
        {
            item.IsExpanded = !item.IsExpanded;
        }

        /// <summary>
        /// Has no body; it exists only so the focus command has a target.
        /// </summary>
        private void EntryFocused(object item)
        {
        }

        /// <summary>
        /// The parameter must be a QuestionCellModel or the cast throws. For Timestamp rows, any
        /// "sys: " or "user: " prefix is stripped, every period is removed and "user: " is
        /// prefixed. For example, "sys: 10:30 a.m." becomes "user: 10:30 am". UpdateData then runs
        /// for every control type.
        /// </summary>
        private void EntryUnfocused(object item)
        {
            QuestionCellModel model = (QuestionCellModel)item;

            if (model.AnswerControl == "Timestamp")
            {
                string value = model.EditorText;
                if (value.Contains("sys: "))
                {
                    value = value.Replace("sys: ", "");
                }

                if (value.Contains("user: "))
                {
                    value = value.Replace("user: ", "");
                }

                DateTime srcTime;
                DateTime.TryParse(value, out srcTime);

                model.EditorText = "user: " + value.Replace(".", "");
            }

            model.UpdateData();
        }

        private void ExpandQuestions(object item)
        {
            foreach (QuestionCellModel model in QuestionList)
            {
                model.IsExpanded = true;
            }
        }

        private void CollapseQuestions(object item)
        {
            foreach (QuestionCellModel model in QuestionList)
            {
                model.IsExpanded = false;
            }
        }

        /// <summary>
        /// For DropdownWithOther rows, the picker gets true plus the current other-text so it can
        /// offer a free-text choice. On selection, the index is stored silently and EditorText
        /// becomes either the entered other-text or the option text. UpdateData then runs, and
        /// EditorTextReadOnly is copied from EditorText.
        /// </summary>
        private void ShowDropdown(QuestionCellModel item)
        {
            DropdownQuery<DropdownCellModel> dropdownQuery = new DropdownQuery<DropdownCellModel>(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id);

            DropdownViewModel model = null;
            if (item.AnswerControl == "DropdownWithOther")
            {
                model = new DropdownViewModel(Model.UserSession, dropdownQuery, item.Qq_Id, "answerControlDisplayList", true, item.OtherOptionText);
            }
            else
            {
                model = new DropdownViewModel(Model.UserSession, dropdownQuery, item.Qq_Id, "answerControlDisplayList");
            }
            
            model.Selected += (object sender, EventArgs<DropdownCellModel> e) => 
            {
                DropdownCellModel ret = e.Value;
                Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    item.DisableIncomingEvent = true;
                    item.RadioButtonSelection = ret.Index;
                    item.DisableIncomingEvent = false;


                    if (ret.IsOther == true)
                    {
                        item.EditorText = ret.OtherOptionText;
                        item.OtherOptionText = ret.OtherOptionText;
                    }
                    else
                    {
                        item.EditorText = ret.Text;
                    }

                    item.UpdateData();
                    item.EditorTextReadOnly = item.EditorText;
                }));
            };

            RequestNavigation(model);
        }

        /// <summary>
        /// The current TextValue, or empty when it is null, is passed so earlier choices show as
        /// selected. On return, the three fields are set silently and a single UpdateData persists
        /// them.
        /// </summary>
        private void ShowMultiSelect(QuestionCellModel item)
        {
            MultiSelectQuery<MultiSelectCellModel> multiSelectQuery = new MultiSelectQuery<MultiSelectCellModel>(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id);

            MultiSelectViewModel model = null;
            model = new MultiSelectViewModel(Model.UserSession, multiSelectQuery, item.Qq_Id, "answerControlDisplayList", item.Question, item.TextValue ?? "", item.OtherOptionText);


            model.Selected += (object sender, EventArgs<MultiSelectArg> e) =>
            {
                Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    item.DisableIncomingEvent = true;
                    item.TextValue = e.Value.TextValue;
                    item.OtherOptionText = e.Value.OtherOptionText;
                    item.EditorTextReadOnly = e.Value.TextValueReadOnly;
                    item.DisableIncomingEvent = false;

                    item.UpdateData();
                }));
            };

            RequestNavigation(model);
        }

        /// <summary>
        /// Reuses the dropdown picker with the "answer" field and writes the chosen text into
        /// EditorText.
        /// </summary>
        private void ShowTimestamp(QuestionCellModel item)
        {
            DropdownQuery<DropdownCellModel> dropdownQuery = new DropdownQuery<DropdownCellModel>(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id);

            DropdownViewModel model = new DropdownViewModel(Model.UserSession, dropdownQuery, item.Qq_Id, "answer");

            model.Selected += (object sender, EventArgs<DropdownCellModel> e) =>
            {
                DropdownCellModel ret = e.Value;
                Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    item.EditorText = ret.Text;
                    item.UpdateData();
                }));
            };

            RequestNavigation(model);
        }

        /// <summary>
        /// The chosen DateTime is written with the current culture's default format. The handler
        /// updates the row on whatever thread raises Saving.
        /// </summary>
        private void SetTime(QuestionCellModel item)
        {
            DateTimePickerViewModel model = new DateTimePickerViewModel(Model.UserSession);
            
            model.Saving += delegate (object sender, EventArgs<DateTime> args)
                {
                    item.EditorText = args.Value.ToString();
                    item.UpdateData();
                };

            RequestNavigation(model);
        }

        /// <summary>
        /// The background is the first image when the row has any active image; otherwise it is the
        /// blank canvas file. On save, a row with no active image gets a new jpg entry that is
        /// selected and then marked "update". Otherwise the first entry's content is overwritten
        /// and given a new UpdatedId of "Img" plus a yyMMddHHmmss timestamp. The canvas icon turns
        /// green while any active image exists.
        /// </summary>
        private void GotoCanvas(QuestionCellModel item)
        {
            ImageSource imageSource = Helpers.GetActiveImageCount(item.Images) == 0 ?
                ImageSource.FromFile("Canvas6by5.png") :
                Helpers.ByteArrayToImageSource(item.Images[0].Content);
            ImageSource actualSource = ImageSource.FromFile("Canvas6by5.png");
            ImageViewModel model = new ImageViewModel(Model.UserSession, imageSource, actualSource);
            model.Saving += delegate (object sender, EventArgs<byte[]> e)
            {
                if (Helpers.GetActiveImageCount(item.Images) == 0)
                {
                    MediaInfo info = Helpers.CreateMediaInfo(e.Value, item, false, 0, 0, DateTime.Now, "jpg", "");
                    item.Images.Add(info);
                    item.SelectedImage = info;
                    item.UpdateImageList();
                    info.Mode = "update";
                }
                else
                {
                    item.Images[0].Content = e.Value;
                    item.SelectedImage = item.Images[0];

                    item.SelectedImage.UpdatedId = "Img" + DateTime.Now.ToString("yyMMddHHmmss");
                    item.SelectedImage.Mode = "update";
                    item.SelectedImage.TagUpdateOnly = false;
                    item.UpdateImageList();
                }

                item.CanvasImageFile = Helpers.GetActiveImageCount(item.Images) == 0 ? "canvasblack.png" : "canvasgreen.png";
            };

            RequestNavigation(model);
        }
            
        /// <summary>
        /// Only the row's Qqii_Id reaches CanvasViewViewModel, which loads the drawing itself.
        /// </summary>
        private void GotoCanvasView(QuestionCellModel item)
        {
            ImageSource imageSource = Helpers.GetActiveImageCount(item.Images) == 0 ?
                ImageSource.FromFile("Canvas6by5.png") :
                Helpers.ByteArrayToImageSource(item.Images[0].Content);
            ImageSource actualSource = ImageSource.FromFile("Canvas6by5.png");
            CanvasViewViewModel model = new CanvasViewViewModel(Model.UserSession, item.Qqii_Id);

            RequestNavigation(model);
        }

        /// <summary>
        /// The row's IntegerValue, cast to long, selects which grid the SectionGridQuery loads.
        /// </summary>
        private void GotoGrid(QuestionCellModel item)
        {
            SectionGridQuery channelQuery = new SectionGridQuery(Model.UserSession, QuestionQuery.Qqi_Id, (long)item.IntegerValue);
            GridViewModel model = new GridViewModel(Model.UserSession, channelQuery, item);

            RequestNavigation(model);
        }
        
        /// <summary>
        /// Opens the first attached entry as a PDF, or a generated blank PDF when the row has none.
        /// isCanvasToPdf is true only for the CanvasToPdf control.
        /// </summary>
        private void GotoPdf(QuestionCellModel item)
        {
            bool isCanvasToPdf = item.AnswerControl == "CanvasToPdf" ? true : false;
            MemoryStream memStream = new MemoryStream(item.Images.Count == 0 ? Helpers.CreateBlankPdf() : item.Images[0].Content);
            PdfViewModel model = new PdfViewModel(Model.UserSession, memStream, item.MinPdfPages, "", isCanvasToPdf);
            model.Saving += delegate (object sender, PdfEventArgs e)
            {
                memStream = null;

                PdfEventArgs args = (PdfEventArgs)e;
                // Trims Images to at most one entry by removing from the end. With 3 entries,
                // indexes 2 and 1 are removed and index 0 stays.
                while (item.Images.Count > 1)
                {
                    for (int i = item.Images.Count - 1; i > 0; i--)
                    {
                        item.Images.RemoveAt(i);
                    }
                }

                if (item.Images.Count == 0)
                {
                    MediaInfo info = Helpers.CreateMediaInfo(args.Content, item, false, 0, 0, DateTime.Now, "pdf", "");

                    item.MinPdfPages = args.MinPdfPages;
                    item.Images.Add(info);

                    item.SelectedImage = info;
                    item.UpdateImageList();
                    info.Mode = "update";
                }
                else
                {
                    // Overwriting also clears Deleted, so a PDF that was marked for deletion is
                    // revived with the new content and MinPdfPages.
                    item.Images[0].Content = args.Content;
                    item.MinPdfPages = args.MinPdfPages;
                    item.SelectedImage = item.Images[0];

                    item.SelectedImage.UpdatedId = "Img" + DateTime.Now.ToString("yyMMddHHmmss");
                    item.SelectedImage.Mode = "update";
                    item.SelectedImage.TagUpdateOnly = false;
                    item.SelectedImage.Deleted = false;
                    item.UpdateImageList();
                }

                // Here the icon depends on the raw entry count rather than the active-image count
                // used by GotoCanvas.
                item.CanvasImageFile = item.Images.Count == 0 ? "canvasblack.png" : "canvasgreen.png";
            };
            RequestNavigation(model);
        }


        /// <summary>
        /// Runs on a background thread and blocks it on the confirmation dialog. Only after "Yes"
        /// and a non-null stored original does it overwrite the first entry on the main thread.
        /// Rows with no entries are left unchanged.
        /// </summary>
        private void GetOriginalForm(QuestionCellModel item)
        {
            Task.Run(()=>
            {
                ConfirmConfig rc = new ConfirmConfig { Message = "Are you sure you want to restore original form?", OkText = "Yes", CancelText = "No" };
                bool r = Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(rc).GetAwaiter().GetResult();
                if (r == true)
                {
                    byte[] orgBytes = Helpers.GetOriginalForm(Model.UserSession.DocDatabase, QuestionQuery.Qqi_Id, item.Qqii_Id);
                    if(orgBytes != null)
                    {
                        Device.BeginInvokeOnMainThread(new Action(() =>
                        {
                            if (item.Images.Count == 0)
                            {
                                return;
                            }

                            item.Images[0].Content = orgBytes;
                            item.SelectedImage = item.Images[0];
                            item.SelectedImage.UpdatedId = "Img" + DateTime.Now.ToString("yyMMddHHmmss");
                            item.SelectedImage.Mode = "update";
                            item.SelectedImage.TagUpdateOnly = false;
                            item.UpdateImageList();
                        }));
                    }
                }
            });            
        }

        /// <summary>
        /// Runs synchronously despite its name. It clears BinaryValue and marks the first entry for
        /// deletion unless it is already deleted. UpdateImageList runs while that entry is still in
        /// Images, and only then is the list emptied.
        /// </summary>
        private void ClearSignatureAsync(QuestionCellModel item)
        {
            item.BinaryValue = null;


            if (item.Images.Count > 0)
            {
                if (item.Images[0].Deleted == false)
                {
                    item.SelectedImage = item.Images[0];
                    item.SelectedImage.Deleted = true;
                    item.SelectedImage.Mode = "delete";
                }
            }

            item.UpdateImageList();

            item.Images.Clear();
        }

        /// <summary>
        /// IsNavigationTo is true while the picker is open. The picked image is resized with
        /// Constants.ImageMinLength and then stored by SaveImageStream as a non-camera image with
        /// the current time.
        /// </summary>
        private async Task UploadSignatureAsync(QuestionCellModel item)
        {
            IsNavigationTo = true;

            PictureWithJpegInfo pictureInfo;
            pictureInfo = await DependencyService.Get<IPicturePicker>().GetImageStreamAsync();
            using (MemoryStream ms = new MemoryStream())
            {
                pictureInfo.Stream.CopyTo(ms);
                byte[] bytes = Helpers.ResizeImageIOS(ms.ToArray(), Constants.ImageMinLength);                
                SaveImageStream(item, new MemoryStream(bytes), DateTime.Now);                
            }

            IsNavigationTo = false;
        }

        private void SignDigitalSignatureAsync(QuestionCellModel item)
        {
            IsNavigationTo = true;

            // The signature screen is keyed by Constants.DocPrefix joined to the questionnaire's
            // Qqi_Id. IsNavigationTo is reset only inside the Saving handler.
            InspectionSignatureViewModel model = new InspectionSignatureViewModel(Model.UserSession, Constants.DocPrefix + Model.UserSession.ProjectItem.Qqi_Id.ToString(), false);

            model.Saving += delegate (object sender, EventArgs<byte[]> args)
            {
                SaveImageStream(item, new MemoryStream(args.Value), DateTime.Now, false, 0, 0);
                IsNavigationTo = false;
            };

            RequestNavigation(model);
        }

        /// <summary>
        /// Takes a camera photo and stores it with the session's geolocation. Any exception is
        /// swallowed after IsNavigationTo is reset, so a failed capture leaves the row as it was.
        /// </summary>
        private async Task TakeSignatureAsync(QuestionCellModel item)
        {
            try
            {
                IsNavigationTo = true;

                Plugin.Media.Abstractions.MediaFile file;
                file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions());
                SaveImageStream(item, file.GetStream(), DateTime.Now, true, Model.UserSession.GeoLocationX, Model.UserSession.GeoLocationY);
                IsNavigationTo = false;
            }
            catch
            {
                IsNavigationTo = false;
            }            
        }

        /// <summary>
        /// A null stream is ignored. Otherwise the bytes become BinaryValue, Images is replaced by
        /// a single jpg entry that is selected and listed, and the entry is then marked "insert".
        /// The method closes the stream it is given, so callers must not reuse it.
        /// </summary>
        private void SaveImageStream(QuestionCellModel item, Stream stream, DateTime timestamp, bool isTakenPhoto = false, double geoLocX = 0.0, double geoLocY = 0.0)
        {
            if (stream != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    item.BinaryValue = ms.ToArray();
                    MediaInfo info = Helpers.CreateMediaInfo(item.BinaryValue, item, isTakenPhoto, geoLocX, geoLocY, timestamp, "jpg");
                    item.Images.Clear();
                    item.Images.Add(info);
                    item.SelectedImage = info;
                    item.UpdateImageList();

                    info.Mode = "insert";
                }
                stream.Close();
            }
        }

        /// <summary>
        /// Toggles N/A, pushes the new state to the dependent questions and sections, closes the
        /// swipe (which needs Init(SfListView) first) and removes the row when N/A rows are hidden.
        /// </summary>
        private void ChangeNAQuestion(QuestionCellModel item)
        {
            item.NotApplicable = !item.NotApplicable;
            ChangeTargetNAQuestions(item);
            ChangeTargetNASections(item);


            MainListView.ResetSwipe(true);

            if(item.NotApplicable && HideNAQuestion)
            {
                QuestionList.Remove(item);
            }

        }

        /// <summary>
        /// targetNANAQuestions is a "|"-separated list of Qq_Id values; for example, "12|40" gives
        /// 12 and 40. A non-numeric or empty segment makes long.Parse throw. Setting N/A marks each
        /// loaded target N/A with NaSetBySys. Clearing reverts only targets whose NaSetBySys is
        /// set, so a target the user marked N/A stays N/A. Targets not in QuestionList are skipped.
        /// </summary>
        private void ChangeTargetNAQuestions(QuestionCellModel item)
        {
            if(string.IsNullOrEmpty(item.targetNANAQuestions))
            {
                return;
            }

            List<long> list = item.targetNANAQuestions.Split('|').Select(long.Parse).ToList();
            foreach (long listItem in list)
            {
                QuestionCellModel targetItem = QuestionList.FirstOrDefault(x => x.Qq_Id == listItem);
                if (targetItem != null)
                {
                    targetItem.DisableIncomingEvent = true;

                    if (item.NotApplicable)
                    {
                        targetItem.NotApplicable = true;
                        targetItem.NaSetBySys = true;
                    }
                    else
                    {
                        if(!item.NotApplicable && targetItem.NaSetBySys)
                        {
                            targetItem.NotApplicable = false;
                            targetItem.NaSetBySys = false;
                        }
                    }
                    targetItem.DisableIncomingEvent = false;
                    // The change is made silently and then UpdateData runs once, so each target
                    // saves a single combined update.
                    targetItem.UpdateData();
                }
            }
        }

        /// <summary>
        /// Saves the row's new N/A value to every listed section and reports all of them through
        /// UpdateSectionNA. Ids use the same "|" format, and a repeated id such as "5|5" makes
        /// Dictionary.Add throw.
        /// </summary>
        private void ChangeTargetNASections(QuestionCellModel item)
        {
            if (string.IsNullOrEmpty(item.targetNASections))
            {
                return;
            }

            List<long> list = item.targetNASections.Split('|').Select(long.Parse).ToList();
            Dictionary<long, bool> sectionIds = new Dictionary<long, bool>();
            foreach (long listItem in list)
            {
                SectionModel<SectionCellModel> sectionModel = new SectionModel<SectionCellModel>(Model.UserSession);
                sectionModel.SaveNotApplicableValue(listItem, item.NotApplicable);

                sectionIds.Add(listItem, item.NotApplicable);
            }

            UpdateSectionNA?.Invoke(this, new EventArgs<Dictionary<long, bool>>(sectionIds));
        }

        /// <summary>
        /// Reports only the sections whose SaveNotApplicableValue returned true, and raises the
        /// event only when there are subscribers and at least one such section.
        /// </summary>
        private void ChangeNAForSections(List<long> sectionIds, bool isNA)
        {
            Dictionary<long, bool> changedSectionIds = new Dictionary<long, bool>();
            foreach (long listItem in sectionIds)
            {
                SectionModel<SectionCellModel> sectionModel = new SectionModel<SectionCellModel>(Model.UserSession);

                if(sectionModel.SaveNotApplicableValue(listItem, isNA) == true)
                {
                    changedSectionIds.Add(listItem, isNA);
                }
            }

            if(UpdateSectionNA != null && changedSectionIds.Count > 0)
            {
                UpdateSectionNA.Invoke(this, new EventArgs<Dictionary<long, bool>>(changedSectionIds));
            }

        }

        /// <summary>
        /// Clears the comment and the failed flag, then marks every attachment for deletion,
        /// selecting each one and calling UpdateData per entry so each deletion is recorded. The
        /// camera icon becomes red when no active image remains and an attachment is required,
        /// default when none is required, and green otherwise. The note icon resets because the
        /// comment is now empty.
        /// </summary>
        private void RemoveCommentAndPhoto(QuestionCellModel item)
        {
            item.CommentText = "";
            item.InspectionFailed = false;
            foreach (MediaInfo info in item.Images)
            {
                info.Mode = "delete";
                info.Deleted = true;
                item.SelectedImage = info;
                item.UpdateData();
            }
            item.SelectedImage = null;
            item.CameraImageFile = item.Images == null || Helpers.GetActiveImageCount(item.Images) == 0 ? item.RequireAttachment ? "camerared.png" : "cameradefault.png" : "cameragreen.png";
            item.NoteImageFile = string.IsNullOrEmpty(item.CommentText.Trim()) ? "notedefault.png" : "notegreen.png";

            MainListView.ResetSwipe(true);
        }

        /// <summary>
        /// Only Radio rows with a QuickAcceptValue change. The value is parsed as the option index,
        /// so "2" selects option 2 and a non-numeric value throws inside the task.
        /// </summary>
        private async Task ProcessQuickAcceptQuestion(QuestionCellModel item)
        {
            await Task.Run(() => 
            {
                if (item.AnswerControl == "Radio" && string.IsNullOrEmpty(item.QuickAcceptValue) == false)
                {
                    item.RadioButtonSelection = int.Parse(item.QuickAcceptValue);
                }
            });

            MainListView.ResetSwipe(true);
        }

        /// <summary>
        /// Toggles the flag and closes the swipe; ChangePassToFutureQuestion does the same for
        /// PassToFutureInspection.
        /// </summary>
        private void ChangeFailedInspectionQuestion(QuestionCellModel item)
        {
            item.InspectionFailed = !item.InspectionFailed;
            MainListView.ResetSwipe(true);
        }

        private void ChangePassToFutureQuestion(QuestionCellModel item)
        {
            item.PassToFutureInspection = !item.PassToFutureInspection;
            MainListView.ResetSwipe(true);
        }

        /// <summary>
        /// Fills only Radio rows whose selection is still 0, which the alert calls incomplete, and
        /// persists each one with UpdateData. Other control types are not touched. The success
        /// alert appears even when no row changed.
        /// </summary>
        private async Task QuickAcceptValueAsync()
        {
            foreach (QuestionCellModel item in QuestionList)
            {
                if (string.IsNullOrEmpty(item.QuickAcceptValue) == false)
                {
                    switch (item.AnswerControl)
                    {
                        case "Radio" when item.RadioButtonSelection == 0:
                            item.RadioButtonSelection = int.Parse(item.QuickAcceptValue);
                            item.UpdateData();
                            break;
                    }
                }
            }

            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Successfully updated incompleted questions with designated values.");
        }

        /// <summary>
        /// The list of question texts follows QuestionList order, so the selected index maps back
        /// to the same row for ScrollTo. This holds only if the list has not changed while the
        /// picker is open.
        /// </summary>
        private void SectionMenu()
        {
            List<string> slectionList = new List<string>();
            QuestionList.ToList().ForEach(x => { slectionList.Add(x.Question); });
            SelectionViewModel model = new SelectionViewModel(slectionList, ProjectName, "Please select a question");

            model.Selected += (object sender, EventArgs<int> args) =>
            {
                MainListView.ScrollTo(QuestionList[args.Value], Syncfusion.ListView.XForms.ScrollToPosition.Center, true);
            };

            RequestNavigation(model);
        }

        /// <summary>
        /// Unhooks and disposes each row, drops the queries, disposes the model and forces a
        /// garbage collection. The rows themselves stay in QuestionList.
        /// </summary>
        public void Dispose()
        {
            foreach (QuestionCellModel model in QuestionList)
            {
                model.QuestionCellDataChanged -= Question_DataChanged;
                model.Dispose();
            }

            LookupComment = null;
            FailedReasons = null;
            QuestionQuery = null;
            Model.Dispose();
            GC.Collect();
        }
    }
}
