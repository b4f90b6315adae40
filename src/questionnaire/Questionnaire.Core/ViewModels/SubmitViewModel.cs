/*
 * Drives the final submit screen of an inspection questionnaire. Init first loads the maintenance
 * document (status list and submit delay), then the project document (recipients, status,
 * signature and score), the manager defaults and the question list, and last shows any failure,
 * warning or attachment alerts. Questions arrive through QuestionModel events, are marshalled onto
 * the main thread into QuestionList, and edits are saved back as they happen. Both submit paths,
 * SendInspectionToManager and SendToOffice, run ValidateData first and then write status fields
 * into the Couchbase Lite project document. For the Azure storage repository they also upload JSON
 * and post queue messages before navigating back to the root page. Signature capture, Dropbox
 * export, the dropdown pickers and the trade summary email are side actions that share the
 * session, the InspectorSignature value and the Switch* in-progress flags.
 */
using Acr.UserDialogs;
using Couchbase.Lite;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Interface;
using Questionnaire.Core.Models;
using Questionnaire.Core.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Questionnaire.Core.ViewModels
{
    /// <summary>
    /// The session model is owned through the base class and disposed in Dispose. The constructor
    /// only stores IsCanceled, so Init must be called afterwards before any data is shown.
    /// </summary>
    public sealed class SubmitViewModel: BaseViewModel<SubmitModel, CouchbaseContext>, IDisposable
    {
        /// <summary>
        /// Created anew by each GetSubmitViewQuestions call. Its events fill QuestionList, and
        /// QuestionModel_DataChanged saves cells through it, so it must exist before any cell edit
        /// is raised.
        /// </summary>
        private QuestionModel<QuestionCellModel> QuestionModel;
        /// <summary>
        /// Holds the most recently opened picker. ShowManagerDropdown and ShowCancelReasonDropdown
        /// each replace it and attach their own Selected handler to the new instance.
        /// </summary>
        private DropdownViewModel DropdownModel;
        private double _mainListViewHeight;
        private QuestionCellModel _nRIQuestion;
        private byte[] _inspectorSignature = null;
        private bool _showManagerList;
        private List<string> _statuses;
        /// <summary>
        /// Index into Statuses. Index 0 is the "Not Selected" placeholder that InitializeStatusList
        /// always inserts first, and ValidateData rejects it when a status is required.
        /// </summary>
        private int _statusSelection;
        private List<string> _reinspectOptions;
        private int _isReinspectRequiedSelection;
        private double _score;
        private double _scoreWithValue;
        private string _managerEmail = string.Empty;
        private string _managerQueue = string.Empty;
        private string _managerPhone = string.Empty;
        /// <summary>
        /// Pause used after a non-Azure office submit. The initial 1 is replaced by
        /// GetDocMaintenanceData, which uses 10 when the maintenance document has no
        /// submitDelayInSeconds.
        /// </summary>
        private int SubmitDelayInSeconds { get; set; } = 1;
        private string _appVersion = string.Empty;
        private string _questionnaireStatus = string.Empty;
        private string _questionnaireComplete = string.Empty;
        private string _monitorStarted = string.Empty;
        private string _monitorCompleted = string.Empty;
        private string _monitorStatus = string.Empty;
        private string _monitorReceived = string.Empty;
        private int _submitCount = 0;
        private Color _processMessageBackground = Color.Red;
        private bool _processMessageVisible = false;
        private string _submitMsg;
        private bool _turnOnSupportInfo;
        private bool _sendToManager;
        private string _canceledReason;
        /// <summary>
        /// The Switch* flags mark an operation in progress. SendInspectionToManager and
        /// SendToOffice lower theirs on their failure paths, and both Dropbox copies lower
        /// SwitchCopyToDropbox when they end.
        /// </summary>
        private bool _switchSendToOther = false;
        private bool _switchSendToManager = false;
        private bool _switchSendToOffice = false;
        private bool _switchCopyToDropbox = false;
        private bool _switchEmailTradeSummary = false;
        private double _progressValue = 0;
        private bool _progressVisible = false;
        private string _emailRecipients;

        /// <summary>
        /// Bound list of question cells. Only the NewItemAdded handler adds to it, on the main
        /// thread, and the other QuestionModel handlers look cells up in it by Qqii_Id.
        /// </summary>
        public  ObservableCollection<QuestionCellModel> QuestionList { get; } = new ObservableCollection<QuestionCellModel>();
        
        private StringBuilder Error = new StringBuilder();

        /// <summary>
        /// Set by GotoNotes and handed to the supplement page; GotoImage builds fresh queries
        /// instead of storing them here.
        /// </summary>
        private LookupCommentQuery<LookupCommentCellModel> LookupComment;
        private FailedReasonListQuery<FailedReasonListCellModel> FailedReasons;

        /// <summary>
        /// Each expression-bodied command property builds a new Command on every read, so two reads
        /// of the same property return two distinct instances.
        /// </summary>
        public ICommand SendToManagerCommand => new Command(SendInspectionToManager);
        public ICommand SendToOfficeCommand => new Command(SendToOffice);
        public ICommand UploadPhotoCommand => new Command(async () => { await UploadPhotoAsync(); });
        public ICommand TakePhotoCommand => new Command(async () => { await TakePhotoAsync(); });
        public ICommand CopyToDropboxCommand => new Command(async () => { await CopyToDropboxAsync(); });
        public ICommand SignDigitalSignatureCommand => new Command(SignDigitalSignature);
        public ICommand CopyDocOnlyToDropboxCommand => new Command(async () => { await CopyDocOnlyToDropboxAsync(); });
        public ICommand EntryUnfocusedCommand => new Command(EntryUnfocused);
        public ICommand EmailRecipientsUnfocusedCommand => new Command(EmailRecipientsEntryUnfocused);
        /// <summary>
        /// The trade summary email is always requested with the success flag set to true.
        /// </summary>
        public ICommand EmailCommand => new Command(() => { SendTradeSummary(true); });
        
        public ICommand ShowManagerDropdownCommand => new Command(() => { ShowManagerDropdown(); });
        public ICommand ShowCancelReasonDropdownCommand => new Command(() => { ShowCancelReasonDropdown(); });
        public ICommand GotoNotesCommand => new Command<QuestionCellModel>(param =>
        {
            GotoNotes(param);
        });

        public ICommand GotoImageCommand => new Command<QuestionCellModel>(param =>
        {
            GotoImage(param);
        });

        /// <summary>
        /// Toggles the cell's NotApplicable value directly; no save call is made here.
        /// </summary>
        public ICommand ChangeNACommand => new Command<QuestionCellModel>
                (
                    (item) =>
                    {
                        ChangeNAQuestion(item);
                    }
                );

        /// <summary>
        /// Read through to the session's project on every access.
        /// </summary>
        public string ProjectName => Model.UserSession.ProjectItem.ProjectName;
         
        /// <summary>
        /// Grown by GetSubmitViewQuestions for each added cell, after being reset to 0 there.
        /// </summary>
        public double MainListViewHeight
        {
            get => _mainListViewHeight;
            set
            {
                SetProperty(ref _mainListViewHeight, value);
                RaisePropertyChanged("MainListViewHeight");
            }
        }

        public QuestionCellModel NRIQuestion
        {
            get => _nRIQuestion;
            set
            {
                SetProperty(ref _nRIQuestion, value);
                RaisePropertyChanged("");
            }
        }

        /// <summary>
        /// Raw image bytes of the inspector's signature. A null value means none is on file, and
        /// ValidateData then blocks either submit.
        /// </summary>
        public byte[] InspectorSignature
        {
            get => _inspectorSignature;
            set
            {
                SetProperty(ref _inspectorSignature, value);
                RaisePropertyChanged("InspectorSignature");
            }
        }
        /// <summary>
        /// Read from the project document's inspectorCategory. The values "New" and "Training" turn
        /// on ShowManagerList for inspections that are not canceled.
        /// </summary>
        private string InspectorCategory { get; set; }
        /// <summary>
        /// When true, ValidateData with validateCategory refuses an office submit for a user who is
        /// not a manager, unless the inspection is canceled or SwitchCopyToDropbox is set.
        /// </summary>
        public bool ShowManagerList
        {
            get => _showManagerList;
            set
            {
                SetProperty(ref _showManagerList, value);
                RaisePropertyChanged("ShowManagerList");
            }
        }

        /// <summary>
        /// The setter raises no change notice. InitializeStatusList raises one for Statuses itself
        /// after filling the list, so bindings see the complete list once.
        /// </summary>
        public List<string> Statuses
        {
            get => _statuses;
            set
            {
                _statuses = value;
            }
        }
        public int StatusSelection
        {
            get => _statusSelection;
            set
            {
                SetProperty(ref _statusSelection, value);
                RaisePropertyChanged("StatusSelection");
            }
        }

        public List<string> ReinspectOptions {
            get => _reinspectOptions;
            set
            {
                _reinspectOptions = value;
            }
        }
        public int IsReinspectRequiedSelection
        {
            get => _isReinspectRequiedSelection;
            set
            {
                SetProperty(ref _isReinspectRequiedSelection, value);
                RaisePropertyChanged("IsReinspectRequiedSelection");
            }
        }

        /// <summary>
        /// Filled from the user context by GetManagerData or from the manager picker.
        /// SendInspectionToManager stores it on the document and, for non-Azure repositories,
        /// appends it to channels; ValidateData rejects an empty value when a manager is required.
        /// </summary>
        public string ManagerEmail
        {
            get => _managerEmail;
            set
            {
                SetProperty(ref _managerEmail, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Target queue for the first message in SendInspectionToManager. The picker fills it from
        /// the part of OtherOptionText before the first '|'.
        /// </summary>
        public string ManagerQueue
        {
            get => _managerQueue;
            set
            {
                SetProperty(ref _managerQueue, value);
                RaisePropertyChanged();
            }
        }

        public string ManagerPhone
        {
            get => _managerPhone;
            set
            {
                SetProperty(ref _managerPhone, value);
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Percentage of counted questions passed, set by CalculateScore and written to the
        /// document on office submit. ScoreWithValue is the same ratio weighted by each question's
        /// scoreNumber.
        /// </summary>
        public double Score
        {
            get => _score;
            set
            {
                SetProperty(ref _score, value);
                RaisePropertyChanged("Score");
            }
        }
        public double ScoreWithValue
        {
            get => _scoreWithValue;
            set
            {
                SetProperty(ref _scoreWithValue, value);
                RaisePropertyChanged("ScoreWithValue");
            }
        }
        public string AppVersion
        {
            get => _appVersion;
            set
            {
                SetProperty(ref _appVersion, value);
                RaisePropertyChanged("ScoreWithValue");
            }
        }
        public string QuestionnaireStatus
        {
            get => _questionnaireStatus;
            set
            {
                SetProperty(ref _questionnaireStatus, value);
                RaisePropertyChanged("QuestionnaireStatus");
            }
        }
         public string QuestionnaireComplete
        {
            get => _questionnaireComplete;
            set
            {
                SetProperty(ref _questionnaireComplete, value);
                RaisePropertyChanged("QuestionnaireComplete");
            }
        }
        public string MonitorStarted
        {
            get => _monitorStarted;
            set
            {
                SetProperty(ref _monitorStarted, value);
                RaisePropertyChanged("MonitorStarted");
            }
        }
        public string MonitorCompleted
        {
            get => _monitorCompleted;
            set
            {
                SetProperty(ref _monitorCompleted, value);
                RaisePropertyChanged("MonitorCompleted");
            }
        }
        public string MonitorStatus
        {
            get => _monitorStatus;
            set
            {
                SetProperty(ref _monitorStatus, value);
                RaisePropertyChanged("MonitorStatus");
            }
        }
        public string MonitorReceived
        {
            get => _monitorReceived;
            set
            {
                SetProperty(ref _monitorReceived, value);
                RaisePropertyChanged("MonitorReceived");
            }
        }
        public int SubmitCount
        {
            get => _submitCount;
            set
            {
                SetProperty(ref _submitCount, value);
                RaisePropertyChanged("SubmitCount");
            }
        }
        public Color ProcessMessageBackground
        {
            get => _processMessageBackground;
            set
            {
                SetProperty(ref _processMessageBackground, value);
                RaisePropertyChanged("ProcessMessageBackground");
            }
        }
        public bool ProcessMessageVisible
        {
            get => _processMessageVisible;
            set
            {
                SetProperty(ref _processMessageVisible, value);
                RaisePropertyChanged("ProcessMessageVisible");
            }
        }
        public string SubmitMsg
        {
            get => _submitMsg;
            set
            {
                SetProperty(ref _submitMsg, value);
                RaisePropertyChanged("SubmitMsg");
            }
        }
        public bool TurnOnSupportInfo {
            get => _turnOnSupportInfo;
            set
            {
                SetProperty(ref _turnOnSupportInfo, value);
                RaisePropertyChanged(nameof(TurnOnSupportInfo));
            }
        }
        /// <summary>
        /// Read from the project document's SendToManager key. When true, GetDocData does not fall
        /// back to the signature kept in the user context.
        /// </summary>
        public bool SendToManager
        {
            get => _sendToManager;
            set
            {
                SetProperty(ref _sendToManager, value);
                RaisePropertyChanged("SendToManager");
            }
        }
        /// <summary>
        /// Saved by both submit paths; ValidateData requires a non-blank value only for a canceled
        /// inspection.
        /// </summary>
        public string CanceledReason
        {
            get => _canceledReason;
            set
            {
                SetProperty(ref _canceledReason, value);
                RaisePropertyChanged("CanceledReason");
            }
        }
        /// <summary>
        /// Evaluated from the session on each access, with no change notice.
        /// </summary>
        public bool IsNotAdmin => !Model.UserSession.UserCtx.IsAdmin;
        /// <summary>
        /// Fixed at construction. It selects the canceled status list and the canceled question
        /// query, skips scoring, and relaxes the mandatory-question and manager checks.
        /// </summary>
        public bool IsCanceled { get; }
        public bool SwitchSendToOther
        {
            get => _switchSendToOther;
            set
            {
                SetProperty(ref _switchSendToOther, value);
                RaisePropertyChanged("SwitchSendToOther");
            }
        }
        public bool SwitchSendToManager
        {
            get => _switchSendToManager;
            set
            {
                SetProperty(ref _switchSendToManager, value);
                RaisePropertyChanged("SwitchSendToManager");
            }
        }
        public bool SwitchSendToOffice
        {
            get => _switchSendToOffice;
            set
            {
                SetProperty(ref _switchSendToOffice, value);
                RaisePropertyChanged("SwitchSendToOffice");
            }
        }
        public bool SwitchCopyToDropbox
        {
            get => _switchCopyToDropbox;
            set
            {
                SetProperty(ref _switchCopyToDropbox, value);
                RaisePropertyChanged("SwitchCopyToDropbox");
            }
        }
        public bool SwitchEmailTradeSummary
        {
            get => _switchEmailTradeSummary;
            set
            {
                SetProperty(ref _switchEmailTradeSummary, value);
                RaisePropertyChanged("SwitchEmailTradeSummary");
            }
        }
        public double ProgressValue
        {
            get => _progressValue;
            set
            {
                SetProperty(ref _progressValue, value);
                RaisePropertyChanged();
            }
        }
        public bool ProgressVisible
        {
            get => _progressVisible;
            set
            {
                SetProperty(ref _progressVisible, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Loaded from the document's emailRecipients, or empty when that key is absent, and
        /// written back by both submit paths.
        /// </summary>
        public string EmailRecipients
        {
            get => _emailRecipients;
            set
            {
                SetProperty(ref _emailRecipients, value);
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Does no loading. Callers must call Init, which reads Model.UserSession, so the session
        /// has to be ready by then.
        /// </summary>
        public SubmitViewModel(CouchbaseContext session, bool isCanceled = false) : base(session) {
            IsCanceled = isCanceled;
        }
        /// <summary>
        /// Runs all loading on a thread-pool task and returns at once. The order matters:
        /// GetDocMaintenanceData builds Statuses before GetDocData maps the stored status onto it.
        /// The alerts run only after the question fetch has been awaited.
        /// </summary>
        public void Init()
        {
            Task.Run(async () =>
            {
                GetDocMaintenanceData();
                GetDocData();
                GetManagerData();
                await GetSubmitViewQuestions();
                // Failed questions force the status to index 1. For an inspection that is not
                // canceled, InitializeStatusList has kept only "Fail" entries after the
                // placeholder, so index 1 is "Fail" whenever the list has one. Example: [Not
                // Selected, Fail] selects Fail.
                if (Model.UserSession.ProjectItem.FailedQuestions.Count > 0)
                {
                    StringBuilder s = new StringBuilder();
                    s.AppendLine("This inspection must fail because of the following failed questions.\n");
                    foreach (string f in Model.UserSession.ProjectItem.FailedQuestions)
                    {
                        s.AppendLine(f);
                    }
                    UserDialogs.Instance.Alert(s.ToString());
                    StatusSelection = 1;
                }
                // Warnings and attachment errors only inform the user; neither one stops the
                // screen from loading.
                string warningMsg = Helpers.GetWarningMessage(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id);
                if (warningMsg.Length > 0)
                {
                    await UserDialogs.Instance.AlertAsync("There are warnings!\n" + warningMsg.ToString());
                }
                string validateMsg = Helpers.VerifyAttachment(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id, Model.UserSession.ProjectItem.UseAttachmentDoc);
                if (validateMsg.Length > 0)
                {
                    await UserDialogs.Instance.AlertAsync("There are errors!  Please contact IT!\n\n" + validateMsg.ToString());
                }
                if (Model.UserSession.ProjectItem.CallITBeforeSubmit)
                {
                    await UserDialogs.Instance.AlertAsync("For troubleshooting purpose with bad Wifi or Cellular signal, please contact IT before submitting.", "Request", "OK");
                }
            });
        }

        /// <summary>
        /// Reads the project document into bindable properties and settles the signature. Statuses
        /// must already be built, because the stored inspectionStatus is looked up in it.
        /// </summary>
        private void GetDocData()
        {
            using (var doc = Model.UserSession.DocDatabase.GetDocument(Model.UserSession.ProjectItem.ProjectDocId))
            {
                EmailRecipients = doc.Contains("emailRecipients") ? doc.GetString("emailRecipients") : "";
                InspectorCategory = doc.GetString("inspectorCategory");
                QuestionnaireStatus = doc.GetString("status");
                SendToManager = doc.Contains("SendToManager") ? doc.GetBoolean("SendToManager") : false;
                CanceledReason = doc.Contains("canceledReason") ? doc.GetString("canceledReason") : "";
                // A stored status missing from the filtered list gives -1, which is replaced by 0,
                // the placeholder. Example: a stored "Pass" when only [Not Selected, Fail] remains
                // yields 0.
                StatusSelection = Statuses.FindIndex(x => x == doc.GetString("inspectionStatus"));
                StatusSelection = StatusSelection == -1 ? 0 : StatusSelection;
                QuestionnaireComplete = doc.GetBoolean("complete").ToString();
                if (!IsCanceled)
                {
                    // Canceled inspections keep Score and ScoreWithValue at their default of 0.
                    CalculateScore(doc.GetArray("questions"));
                }
                // With attachment documents, the signature lives in a separate document whose id
                // is the project id with DocPrefix swapped for AttachmentDocPrefix. Otherwise it
                // is the inspectorSignature blob on the project document.
                if (Model.UserSession.ProjectItem.UseAttachmentDoc)
                {
                    InspectorSignature = Helpers.GetInspectorSignature(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.ProjectDocId.Replace(Constants.DocPrefix, Constants.AttachmentDocPrefix));
                }
                else if(doc.GetBlob("inspectorSignature") != null)
                {
                    InspectorSignature = doc.GetBlob("inspectorSignature").Content;
                }
                
                // A non-admin with no signature, on an inspection not marked SendToManager, gets
                // the signature kept in the user context. It is saved to the document at once, so
                // later reads find it there.
                if (InspectorSignature == null && !Model.UserSession.UserCtx.IsAdmin && !SendToManager)
                {
                    InspectorSignature = Model.UserSession.UserCtx.GetInspectorSignature();
                    if(InspectorSignature != null)
                    {
                        if (Model.UserSession.ProjectItem.UseAttachmentDoc)
                        {
                            Helpers.SaveInspectorSignature(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.ProjectDocId.Replace(Constants.DocPrefix, Constants.AttachmentDocPrefix), InspectorSignature);
                        }
                        else
                        {
                            SaveSignature(Model.UserSession.ProjectItem.ProjectDocId);
                        }
                    }
                }
                if (InspectorCategory == "New" || InspectorCategory == "Training")
                {
                    if (!IsCanceled)
                    {
                        ShowManagerList = true;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the maintenance or master-data document, chosen by repository, and takes the
        /// submit delay and the status list for canceled or active inspections from it. A missing
        /// document is retried recursively. When retry reaches 2, master data is first refreshed
        /// from Azure storage; once retry passes maxRetries, an alert is shown and loading of these
        /// settings stops.
        /// </summary>
        private void GetDocMaintenanceData(int retry = 0, int maxRetries = 4)
        {
            var categoryString = (Model.UserSession.ProjectItem.DataRepository == Constants.AzureStorage) ? Constants.DocMasterData : Constants.DocMaintenance;
            using (var doc = Model.UserSession.DocDatabase.GetDocument(categoryString))
            {
                if (doc == null)
                {
                    retry++;
                    if(retry == 2)
                    {
                        Helpers.UpdateMasterDataFromAzureStorage(Model.UserSession.DocDatabase, Constants.DocMasterData);
                        GetDocMaintenanceData(retry, maxRetries);
                    }
                    else if (retry > maxRetries)
                    {
                        UserDialogs.Instance.AlertAsync("Unable to find maintenance document!");
                        return;
                    }
                    GetDocMaintenanceData(retry, maxRetries);
                    return;
                }

                string statusName = (!IsCanceled) ? "statusList" : "statusCanceledList";
                SubmitDelayInSeconds = doc.Contains("submitDelayInSeconds") ? doc.GetInt("submitDelayInSeconds") : 10;
                InitializeStatusList(doc.GetArray(statusName));
                SetUserIsMangerFlag(doc.GetArray("managers"));
            }
        }

        /// <summary>
        /// Prefills the manager contact from the user context only for the "managers" group with an
        /// iTypeGroupId other than 7. In every other case these fields stay empty until the picker
        /// sets them.
        /// </summary>
        private void GetManagerData()
        {
            if (Model.UserSession.ProjectItem.ManagerGroup == "managers" && Model.UserSession.ProjectItem.iTypeGroupId != 7)
            {
                ManagerEmail = Model.UserSession.UserCtx.ManagerEmail;
                ManagerPhone = Model.UserSession.UserCtx.ManagerPhone;
                ManagerQueue = Model.UserSession.UserCtx.ManagerQueue;                
            }
        }

        /// <summary>
        /// Raised by a cell whose data changed. The sender is the cell itself, and it is saved
        /// through the current QuestionModel.
        /// </summary>
        private void QuestionModel_DataChanged(object sender, EventArgs e)
        {
            QuestionCellModel model = (QuestionCellModel)sender;
            QuestionModel.Save(model);
        }

        /// <summary>
        /// Detaches the save handler from every cell now in QuestionList, undoing the subscription
        /// made in NewItemAdded.
        /// </summary>
        private void ClearQuestionCellDataChangedEvent()
        {
            foreach (QuestionCellModel question in QuestionList)
            {
                question.QuestionCellDataChanged -= QuestionModel_DataChanged;
            }
        }

        /// <summary>
        /// Builds a fresh QuestionModel, wires its events and then awaits the fetch. The handlers
        /// must be attached before FetchQuestionsAsync, or cells raised during the fetch would not
        /// reach this view model.
        /// </summary>
        private async Task GetSubmitViewQuestions()
        {
            QuestionModel = new QuestionModel<QuestionCellModel>(Model.UserSession, true);
            QuestionModel.ClearEvents();
            MainListViewHeight = 0;
            // Every handler marshals to the main thread, because QuestionList and the height are
            // bound to the UI while the fetch runs inside Init's background task.
            QuestionModel.NewItemAdded += (sender, args) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Edits are saved as they happen only while the project is not complete. Cells
                    // of a completed project get no save handler.
                    if (!Model.UserSession.ProjectItem.Complete)
                    {
                        args.QuestionCellDataChanged += QuestionModel_DataChanged;
                    }
                    QuestionList.Add(args);
                    args.DisableIncomingEvent = false;
                    // Each cell adds a fixed height: 42 for an Image answer and 160 for any other.
                    // Example: three text cells and one image give 3 × 160 + 42 = 522.
                    if (args.AnswerControl == "Image")
                    {
                        MainListViewHeight = MainListViewHeight + 42;
                    }
                    else
                    {
                        MainListViewHeight = MainListViewHeight + 160;
                    }
                });
            };

            // Applies an NA change pushed by the model to the matching cell. DisableIncomingEvent
            // is raised around the assignment so the cell can tell this write from a user edit.
            QuestionModel.SetQuestionNA += (sender, args) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    QuestionCellModel item = (from QuestionCellModel x in QuestionList where x.Qqii_Id == args.Qqii_Id select x)?.FirstOrDefault();
                    if (item != null)
                    {
                        item.DisableIncomingEvent = true;
                        item.NotApplicable = args.IsNA;
                        item.DisableIncomingEvent = false;
                    }
                });
            };

            // Formula results are written to FloatValue under the same flag, and then UpdateData
            // is called explicitly. A result for a Qqii_Id not in the list is ignored.
            QuestionModel.SetFormulaQuestion += (sender, args) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    QuestionCellModel item = (from QuestionCellModel x in QuestionList where x.Qqii_Id == args.Qqii_Id select x)?.FirstOrDefault();
                    if (item == null)
                    {
                        return;
                    }
                    item.DisableIncomingEvent = true;
                    item.FloatValue = args.Value;
                    item.DisableIncomingEvent = false;
                    item.UpdateData();
                });
            };

            // Follows the same pattern as the formula handler, but the value goes to TextValue.
            QuestionModel.SetDynamicExpressionQuestion += (sender, args) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    QuestionCellModel item = (from QuestionCellModel x in QuestionList where x.Qqii_Id == args.Qqii_Id select x)?.FirstOrDefault();
                    if (item == null)
                    {
                        return;
                    }
                    item.DisableIncomingEvent = true;
                    item.TextValue = args.Value;
                    item.DisableIncomingEvent = false;
                    item.UpdateData();
                });
            };

            // IsCanceled is passed to the query so that the question set matches the kind of
            // inspection.
            SubmitViewQuestionQuery query = new SubmitViewQuestionQuery(Model.UserSession,
                Model.UserSession.ProjectItem.Qqi_Id, IsCanceled);
            await QuestionModel.FetchQuestionsAsync(query);
        }

        /// <summary>
        /// Rebuilds Statuses with "Not Selected" at index 0, then copies each inspectionStatus from
        /// the array through two filters. A non-empty SamplingGrp drops "Correct and Proceed", and
        /// failed questions on an active inspection keep only "Fail". Example: [Pass, Fail, NRI]
        /// with one failed question yields [Not Selected, Fail].
        /// </summary>
        private void InitializeStatusList(ArrayObject items)
        {
            Statuses = new List<string>();
            Statuses.Add("Not Selected");
            for (int x = 0; x < items.Count; x++)
            {
                var item = items.GetDictionary(x);
                string dictValue = item["inspectionStatus"].String;
                if (Model.UserSession.ProjectItem.SamplingGrp.Count > 0 && dictValue == "Correct and Proceed")
                {
                    continue;
                }
                if(!IsCanceled && Model.UserSession.ProjectItem.FailedQuestions.Count > 0 && dictValue != "Fail")
                {
                    continue;
                }
                Statuses.Add(dictValue);
            }
            RaisePropertyChanged(nameof(Statuses));
        }

        private void SetUserIsMangerFlag(ArrayObject items)
        {
        }

        /// <summary>
        /// Runs when a manager is picked. OtherOptionText must contain at least one '|', with the
        /// queue before it and the phone after it. Example: "q1|555" sets ManagerQueue to q1 and
        /// ManagerPhone to 555, while Text becomes ManagerEmail.
        /// </summary>
        private void DropdownManagerModel_Selected(object sender, EventArgs<DropdownCellModel> e)
        {
            var temp = e.Value;
            Device.BeginInvokeOnMainThread(() =>
            {
                var arrayStr = temp.OtherOptionText.Split('|');
                ManagerEmail = temp.Text;
                ManagerQueue = arrayStr[0];
                ManagerPhone = arrayStr[1];
            });
        }

        /// <summary>
        /// An entry flagged IsOther supplies the reason the user typed, in OtherOptionText; any
        /// other entry uses its Text.
        /// </summary>
        private void DropdownCanceledReasonModel_Selected(object sender, EventArgs<DropdownCellModel> e)
        {
            var temp = e.Value;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (temp.IsOther)
                {
                    CanceledReason = temp.OtherOptionText;
                }
                else
                {
                    CanceledReason = temp.Text;
                }
            });
        }

        /// <summary>
        /// Opens the supplement page on tab 0, for notes, with both queries built for the session's
        /// Qqi_Id and kept in fields.
        /// </summary>
        private void GotoNotes(QuestionCellModel item)
        {
            LookupComment = new LookupCommentQuery<LookupCommentCellModel>(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id);
            FailedReasons = new FailedReasonListQuery<FailedReasonListCellModel>(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id);

            QuestionSupplementViewModel supplementModel = new QuestionSupplementViewModel(Model.UserSession,
                                                            LookupComment, FailedReasons, item, 0, false);
            RequestNavigation(supplementModel);
        }
        /// <summary>
        /// Opens the same supplement page on tab 1, for images, with its queries built inline.
        /// </summary>
        private void GotoImage(QuestionCellModel item)
        {
            QuestionSupplementViewModel supplementModel = new QuestionSupplementViewModel(Model.UserSession,
                new LookupCommentQuery<LookupCommentCellModel>(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id),
                new FailedReasonListQuery<FailedReasonListCellModel>(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id),
                item, 1, false);
            RequestNavigation(supplementModel);
        }

        /// <summary>
        /// Picks an image from the device and saves it as the inspector signature. IsNavigationTo
        /// stays true while the picker is open.
        /// </summary>
        private async Task UploadPhotoAsync()
        {
            IsNavigationTo = true;
            var photo = await DependencyService.Get<IPicturePicker>().GetImageStreamAsync();
            SaveImageStream(photo.Stream);
            IsNavigationTo = false;
        }
        /// <summary>
        /// Any exception from the camera or from reading its result, including a null result, lands
        /// in the catch, which only clears IsNavigationTo.
        /// </summary>
        private async Task TakePhotoAsync()
        {
            try
            {
                IsNavigationTo = true;
                var photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions());

                SaveImageStream(photo.GetStream());
                IsNavigationTo = false;
            }
            catch
            {
                IsNavigationTo = false;
            }
        }

        /// <summary>
        /// Chooses the maintenance category by repository, opens the manager picker filtered by the
        /// project's iTypeGroupId, and routes the choice to DropdownManagerModel_Selected.
        /// </summary>
        private void ShowManagerDropdown()
        {
            var mainCategory = (Model.UserSession.ProjectItem.DataRepository == Constants.AzureStorage) ? Constants.MaintenanceType : Constants.QuestionnaireMaintType;
            IsNavigationTo = true;
            DropdownManagerQuery<DropdownCellModel> query = new DropdownManagerQuery<DropdownCellModel>(Model.UserSession,
                Model.UserSession.ProjectItem.Qqi_Id,
                mainCategory,
                "managers",
                Model.UserSession.ProjectItem.iTypeGroupId);
            DropdownModel = new DropdownViewModel(Model.UserSession, query, 0, "managers");
            DropdownModel.Selected += DropdownManagerModel_Selected;
            RequestNavigation(DropdownModel);
        }

        /// <summary>
        /// Works like ShowManagerDropdown, but filters by the project's MarketAreaId and routes the
        /// choice to DropdownCanceledReasonModel_Selected.
        /// </summary>
        private void ShowCancelReasonDropdown()
        {
            var mainCategory = (Model.UserSession.ProjectItem.DataRepository == Constants.AzureStorage) ? Constants.MaintenanceType : Constants.QuestionnaireMaintType;
            IsNavigationTo = true;
            DropdownCanceledReasonQuery<DropdownCellModel> query = new DropdownCanceledReasonQuery<DropdownCellModel>(Model.UserSession,
                Model.UserSession.ProjectItem.Qqi_Id,
                mainCategory, Model.UserSession.ProjectItem.MarketAreaId);
            DropdownModel = new DropdownViewModel(Model.UserSession, query, 0, "canceledReasons", true);
            DropdownModel.Selected += DropdownCanceledReasonModel_Selected;
            RequestNavigation(DropdownModel);
        }

        /// <summary>
        /// The loading overlay is shown on the main thread from inside the background task.
        /// CopyToDropbox hides it and reports success, since it is called with displayMsg true.
        /// </summary>
        private async Task CopyToDropboxAsync()
        {
            await Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(() => { UserDialogs.Instance.ShowLoading("Saving data to Dropbox... Please wait!", MaskType.Black); });
                CopyToDropbox(true);
            });
        }

        /// <summary>
        /// Works like CopyToDropboxAsync, but exports the document without photos.
        /// </summary>
        private async Task CopyDocOnlyToDropboxAsync()
        {
            await Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(() => { UserDialogs.Instance.ShowLoading("Saving data to Dropbox... Please wait!", MaskType.Black); });
                CopyDocOnlyToDropbox(true);
            });
        }

        /// <summary>
        /// Normalizes Timestamp answers when their entry loses focus. Any "sys: " and "user: "
        /// markers are removed, every '.' is dropped, and "user: " is put in front. Example: "sys:
        /// 10.30" becomes "user: 1030". Every control type then calls UpdateData.
        /// </summary>
        private void EntryUnfocused(object item)
        {
            QuestionCellModel model = (QuestionCellModel)item;
            if (model.AnswerControl == "Timestamp")
            {
                string x = model.EditorText;
                if(x.Contains("sys: ")) {
                    x = x.Replace("sys: ", "");
                }
                if (x.Contains("user: ")) {
                    x = x.Replace("user: ", "");
                }
                model.EditorText = "user: " + x.Replace(".", "");
            }
            model.UpdateData();
        }
        private void EmailRecipientsEntryUnfocused(object item)
        {
        }
        
        /// <summary>
        /// Routes the inspection to a manager. The overlay is shown before the background task
        /// starts. Inside the task, validation requires a manager and a status but skips the
        /// category check. The project document is then updated and, for Azure storage, uploaded
        /// and announced on two queues before returning to the root page.
        /// </summary>
        private void SendInspectionToManager()
        {
            UserDialogs.Instance.ShowLoading("Submitting ... Please wait!", MaskType.Black);

            Task.Run(() =>
            {
                SwitchSendToManager = true;
                if (!ValidateData(true, true, false))
                {
                    UserDialogs.Instance.HideLoading();
                    SwitchSendToManager = false;
                    return;
                }
                
                using (var doc = Model.UserSession.DocDatabase.GetDocument(Model.UserSession.ProjectItem.ProjectDocId))
                {
                    if (doc == null)
                    {
                        UserDialogs.Instance.HideLoading();
                        UserDialogs.Instance.AlertAsync("Unable to find document");
                        SwitchSendToManager = false;
                        return;
                    }                      
                    using (var doc1 = doc.ToMutable())
                    {
                        // Only non-Azure repositories get the manager's email appended to
                        // channels; the array is read, extended and set back on the mutable copy.
                        if (Model.UserSession.ProjectItem.DataRepository != Constants.AzureStorage)
                        {
                            var channels = doc1.GetArray("channels");
                            channels.AddString(ManagerEmail);
                            doc1.SetArray("channels", channels);
                        }

                        // Unlike SendToOfficeProcessing, this path overwrites inspectionEnded with
                        // the current time on every send and does not set complete.
                        doc1.SetDate("inspectionEnded", new DateTimeOffset(DateTime.Now));
                        doc1.SetString("inspectionStatus", Statuses[StatusSelection]);
                        doc1.SetString("canceledReason", CanceledReason);
                        doc1.SetBoolean("sendToManager", true);
                        doc1.SetString("managerEmail", ManagerEmail);
                        doc1.SetString("managerQueue", ManagerQueue);
                        doc1.SetString("inspectorQueue", UserContext.Instance.QueueName);
                        doc1.SetBoolean("managerReceived", false);
                        doc1.SetDate("lastSubmittedTime", new DateTimeOffset(DateTime.Now));
                        doc1.SetString("emailRecipients", EmailRecipients);

                        Model.UserSession.DocDatabase.Save(doc1);
                    }
                }
                // A 250 ms pause separates the local save from the Azure upload that reads the
                // same database.
                Thread.Sleep(250);
                if (Model.UserSession.ProjectItem.DataRepository == Constants.AzureStorage)
                {
                    try
                    {
                        Helpers.SaveJsonToAzureStorage(Model.UserSession.DocDatabase,
                            Model.UserSession.ProjectItem.Qqi_Id,
                            Model.UserSession.ProjectItem.UseAttachmentDoc, "");

                        // Failed items are copied only when the chosen status is "Fail".
                        if (Statuses[StatusSelection] == "Fail")
                        {
                            Helpers.CopyFailedItems(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id);
                        }
                        // The first message goes to the manager's own queue and carries the
                        // action, the Qqi_Id and the inspector's queue name.
                        string newMessage = "{ 'action' : 'manager', 'qqi_Id' : " + Model.UserSession.ProjectItem.Qqi_Id.ToString() + ", 'inspector' : '" + Model.UserSession.UserCtx.QueueName + "' }";
                        Helpers.SendMessageToQueue(ManagerQueue, newMessage);

                        // The second message goes to the task runner queue and carries the
                        // manager's contact details and a text message. Each string value is
                        // passed through EscapeQueueValue because it sits inside single quotes.
                        StringBuilder sendToManagerMsg = new StringBuilder();
                        sendToManagerMsg.Append("{ 'action' : 'sendToManager', 'qqi_Id' : ");
                        sendToManagerMsg.Append(Model.UserSession.ProjectItem.Qqi_Id.ToString());
                        sendToManagerMsg.Append(", 'managerQueue' : '");
                        sendToManagerMsg.Append(EscapeQueueValue(ManagerQueue));
                        sendToManagerMsg.Append("', 'managerEmail' : '");
                        sendToManagerMsg.Append(EscapeQueueValue(ManagerEmail));
                        sendToManagerMsg.Append("', 'managerPhone' : '");
                        sendToManagerMsg.Append(EscapeQueueValue(ManagerPhone));
                        sendToManagerMsg.Append("', 'textMessage' : '");
                        sendToManagerMsg.Append("An inspection is waiting for your review: ");
                        sendToManagerMsg.Append(EscapeQueueValue(Model.UserSession.ProjectItem.ProjectName));
                        sendToManagerMsg.Append(".  If you do not see this inspection in your list, please contact IT providing ID=");
                        sendToManagerMsg.Append(Model.UserSession.ProjectItem.Qqi_Id.ToString());
                        sendToManagerMsg.Append(".'} ");
                        
                        Helpers.SendMessageToQueue(Constants.TaskRunnerInspectionQueue, sendToManagerMsg.ToString());
                    }
                    catch (Exception ex1)
                    {
                        UserDialogs.Instance.HideLoading();
                        UserDialogs.Instance.Alert("Could not send to manager.  " + ex1.Message + ".  Please try again!", "Error");
                        SwitchSendToManager = false;
                        IsNavigationTo = false;
                        return;
                    }
                }

                // Navigation back to the root page runs on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsNavigationTo = true;
                    UserDialogs.Instance.HideLoading();
                    RequestBackToRoot();
                });

            });
        }

        /// <summary>
        /// Texts the user's manager that an inspection reached the given status. It runs on the
        /// main thread and only when a manager phone is known; the message holds the project name,
        /// its Qqi_Id and the inspector's username.
        /// </summary>
        public void NotifyManagerForCanceledInspection(ProjectListCellModel item, string status)
        {
            Device.BeginInvokeOnMainThread(() =>
            {                
                string managerPhone = UserContext.Instance.ManagerPhone;
                if (!string.IsNullOrEmpty(managerPhone))
                {
                    string message = "An inspection is " + status + ": " + item.ProjectName + ".  ID=" + item.Qqi_Id.ToString() + ", Inspector=" + Model.UserSession.UserCtx.Username;
                    Helpers.SendSMSViaTwilio(new string[] { managerPhone }, message);
                }
            });
        }

        /// <summary>
        /// Makes a value fit inside a single-quoted queue field. A null becomes empty, backslashes
        /// are doubled first, and then each single quote gains a backslash. Example: O'Brien\x
        /// becomes O\'Brien\\x. Escaping the quotes first would double their added backslash again.
        /// </summary>
        private static string EscapeQueueValue(string value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Completes the inspection and hands it to the office; validation requires a status and
        /// applies the category check, but not the manager check. For Azure storage, the document
        /// is finalized, uploaded and queued, and an NRI status also closes the other members of
        /// the sampling group. Other repositories only finalize the document and wait
        /// SubmitDelayInSeconds before returning to root.
        /// </summary>
        private void SendToOffice()
        {
            SwitchSendToOffice = true;
            // The overlay text mentions Dropbox when the user's CopyToDropbox setting is on,
            // because SendToOfficeProcessing then exports the inspection.
            if (UserContext.Instance.CopyToDropbox)
            {
                UserDialogs.Instance.ShowLoading("Copying to Dropbox and Submitting ... Please wait!", MaskType.Black);
            }
            else
            {
                UserDialogs.Instance.ShowLoading("Submitting ... Please wait!", MaskType.Black);
            }
            Task.Run(async () =>
            {
                if (!ValidateData(false, true, true))
                {
                    UserDialogs.Instance.HideLoading();
                    SwitchSendToOffice = false;
                    return;
                }
                if (Model.UserSession.ProjectItem.DataRepository == Constants.AzureStorage)
                {
                    try
                    {
                        SendToOfficeProcessing(Model.UserSession.ProjectItem.ProjectDocId, Statuses[StatusSelection]);

                        Helpers.SaveJsonToAzureStorage(Model.UserSession.DocDatabase,
                            Model.UserSession.ProjectItem.Qqi_Id,
                            Model.UserSession.ProjectItem.UseAttachmentDoc, "");

                        // Failed items are copied here only when ProjectItem.SendToManager is
                        // false and the status is "Fail". SendInspectionToManager makes its own
                        // copy for a "Fail" status.
                        if (!Model.UserSession.ProjectItem.SendToManager && Statuses[StatusSelection] == "Fail")
                        {
                            Helpers.CopyFailedItems(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id);
                        }

                        // The inspector queue in the message is the current user's queue when the
                        // project has no manager queue, and the project's stored InspectorQueue
                        // otherwise.
                        var queueName = (Model.UserSession.ProjectItem.ManagerQueue == "") ? Model.UserSession.UserCtx.QueueName : Model.UserSession.ProjectItem.InspectorQueue;
                        string newMessage = "{ 'action' : 'submit', 'parameters' : { 'taskRunnerId' : "
                            + Model.UserSession.ProjectItem.TaskRunnerId + ", 'qqi_Id' : "
                            + Model.UserSession.ProjectItem.Qqi_Id + ", 'submitter' : '"
                            + UserContext.Instance.Username + "' , 'manager' : '"
                            + Model.UserSession.ProjectItem.ManagerQueue + "', 'inspector' : '"
                            + queueName + "' } }";
                        Helpers.SendMessageToQueue(Constants.TaskRunnerInspectionQueue, newMessage);

                        var inspectionStatus = Statuses[StatusSelection];
                        // An NRI result closes the rest of the sampling group. Each other Qqi_Id
                        // in SamplingGrp receives this signature, is finalized as "Canceled", is
                        // uploaded, and is queued with its own taskRunnerId from
                        // SendToOfficeProcessing. The current project is skipped because it was
                        // handled above.
                        if (inspectionStatus == "NRI")
                        {
                            foreach (long item in Model.UserSession.ProjectItem.SamplingGrp)
                            {
                                if (item != Model.UserSession.ProjectItem.Qqi_Id)
                                {
                                    string docId = Constants.DocPrefix + item.ToString();
                                    SaveSignature(docId);
                                    long task1 = SendToOfficeProcessing(docId, "Canceled");
                                    Helpers.SaveJsonToAzureStorage(Model.UserSession.DocDatabase,
                                        item,
                                        Model.UserSession.ProjectItem.UseAttachmentDoc, "");

                                    string message = "{ 'action' : 'submit', 'parameters' : { 'taskRunnerId' : "
                                        + task1 + ", 'qqi_Id' : "
                                        + item + ", 'submitter' : '"
                                        + UserContext.Instance.Username + "' , 'manager' : '"
                                        + Model.UserSession.ProjectItem.ManagerQueue + "', 'inspector' : '"
                                        + queueName + "' } }";
                                    Helpers.SendMessageToQueue(Constants.TaskRunnerInspectionQueue, message);
                                }
                            }
                        }
                        
                        // Both cancel statuses send a text to the manager.
                        if(inspectionStatus == "Canceled" || inspectionStatus == "Canceled Without Notice")
                        {
                            NotifyManagerForCanceledInspection(Model.UserSession.ProjectItem, inspectionStatus);
                        }

                        ((App)Application.Current).IsSubmitted = true;
                    }
                    catch (Exception ex1)
                    {
                        // On failure, the overlay is hidden, the error is shown and the flags are
                        // cleared. The return skips navigation, while the finally block still
                        // runs.
                        UserDialogs.Instance.HideLoading();
                        UserDialogs.Instance.Alert("Could not send to office.  " + ex1.Message + ".  Please try again!", "Error");
                        SwitchSendToOffice = false;
                        IsNavigationTo = false;
                        return;
                    }
                    finally
                    {
                        // Runs on success and on failure alike, so the overlay is gone before any
                        // navigation.
                        UserDialogs.Instance.HideLoading();
                    }
                }
                else
                {
                    SendToOfficeProcessing(Model.UserSession.ProjectItem.ProjectDocId, Statuses[StatusSelection]);
                    UserDialogs.Instance.HideLoading();

                    // Non-Azure repositories have no queue step; the thread waits
                    // SubmitDelayInSeconds before returning to root. Example: the default of 10
                    // seconds gives a 10000 ms pause.
                    Thread.Sleep((1000 * SubmitDelayInSeconds));
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    RequestBackToRoot();
                });
            });
        }
        
        /// <summary>
        /// Finalizes one project document for the office and returns its taskRunnerId, or 0 (after
        /// an alert) when the document is missing. Values are read from the stored document, while
        /// changes go to its mutable copy, which is saved once at the end. A Dropbox export follows
        /// when the user setting asks for it.
        /// </summary>
        private long SendToOfficeProcessing(string docId, string inspectionStatus)
        {
            long taskRunnerId = 0;
            using (var oMutableDoc = Model.UserSession.DocDatabase.GetDocument(docId))
            {
                if (oMutableDoc == null)
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.AlertAsync("Unable to find document!  Please contact IT", "Warning", "OK");
                    SwitchSendToOffice = false;
                    return 0;
                }    
                using (var doc = oMutableDoc.ToMutable())
                {
                    // This stored taskRunnerId is the value SendToOffice puts into the queue
                    // message.
                    taskRunnerId = oMutableDoc.GetLong("taskRunnerId");                    
                    // NRI marks every section except the NRI section as not applicable.
                    // nRI_SetToNA is set only on sections that were applicable before, so it
                    // records which sections NRI itself switched off.
                    if (inspectionStatus == "NRI")
                    {
                        var originalArray = oMutableDoc.GetArray("sections");
                        var modArray = originalArray.ToMutable();
                        for (int x = 0; x < originalArray.Count; x++)
                        {
                            var Dict = originalArray[x].Dictionary;
                            var modDict = Dict.ToMutable();
                            if (Dict.GetLong("qsi_Id") != Constants.NRISectionInstanceId)
                            {
                                if (Dict.GetBoolean("na") == false)
                                {
                                    modDict.SetBoolean("na", true);
                                    modDict.SetBoolean("nRI_SetToNA", true);
                                }
                                modDict.SetBoolean("na", true);
                            }
                            modArray.SetDictionary(x, modDict);
                        }
                        doc.SetArray("sections", modArray);
                    }

                    // An existing inspectionEnded is kept, parsed back from its string form and
                    // stored as a date. Only an absent one takes the current time, so a resubmit
                    // does not move the end time.
                    if (string.IsNullOrEmpty(doc.GetString("inspectionEnded")))
                    {
                        doc.SetDate("inspectionEnded", new DateTimeOffset(DateTime.Now));
                    }
                    else
                    {
                        doc.SetDate("inspectionEnded", DateTimeOffset.Parse(doc.GetString("inspectionEnded")));
                    }
                    doc.SetBoolean("complete", true);
                    doc.SetString("inspectionStatus", inspectionStatus);
                    doc.SetString("canceledReason", CanceledReason);
                    doc.SetDouble("score", Score);
                    doc.SetDouble("scoreWithValue", ScoreWithValue);
                    // A new guid is written on every submit, so each submission of the same
                    // document carries a different value.
                    doc.SetString("guid", System.Guid.NewGuid().ToString());
                    doc.SetDate("lastSubmittedTime", new DateTimeOffset(DateTime.Now));
                    doc.SetString("emailRecipients", EmailRecipients);
                    doc.SetString("submitter", UserContext.Instance.Username);

                    Model.UserSession.DocDatabase.Save(doc);
                }
            }

            // The export runs after the save and outside the document scope, without a success
            // message.
            if (UserContext.Instance.CopyToDropbox)
            {
                CopyToDropbox();
            }
            return taskRunnerId;
        }

        private void ChangeNAQuestion(QuestionCellModel item)
        {
            item.NotApplicable = !item.NotApplicable;
        }

        /// <summary>
        /// Sets getDataFrom on the monitor document, to "Couchbase" unless another value is passed.
        /// A missing document throws InvalidOperationException instead of showing an alert, so the
        /// caller must handle it.
        /// </summary>
        private void SetToCompleteForMonitorDoc(Database database, string monitorDocId, string getDataFrom = "Couchbase")
        {
            using (var document = database.GetDocument(monitorDocId))
            {
                if(document == null)
                {
                    throw new InvalidOperationException("Unable to find current monitor document!");
                }
                using (var mutableDocument = document.ToMutable())
                {
                    mutableDocument.SetString("getDataFrom", getDataFrom);
                    database.Save(mutableDocument);
                }
            }
        }
        
        
        /// <summary>
        /// Computes two percentages over the project's questions array. A question counts only when
        /// it is scorable (true by default), its own na is false and its section in
        /// Helpers.GetSections is applicable; it passes when neither itemFailed nor
        /// inspectionFailed is set. Score counts questions, and ScoreWithValue weights each one by
        /// scoreNumber, which defaults to 1.
        /// </summary>
        private void CalculateScore(ArrayObject items)
        {
            double maxResult = 0;
            double maxResultValue = 0;
            double totalResult = 0;
            double totalResultValue = 0;
            
            for (int x = 0; x < items.Count; x++)
            {
                var item = items.GetDictionary(x);
                bool isScorable = (item.Contains("isScorable")) ? item["isScorable"].Boolean : true;
                double scoreNumber = (item.Contains("scoreNumber")) ? item["scoreNumber"].Double : 1;
                var section_Dictionary = Helpers.GetSections(Model.UserSession.DocDatabase,
                    Model.UserSession.ProjectItem.Qqi_Id);

                var qsi_Id = item.GetLong("qsi_Id");
                if (isScorable && item.GetBoolean("na") == false && section_Dictionary[qsi_Id].NotApplicable == false)
                {
                    maxResult++;
                    maxResultValue += scoreNumber;
                    if (item.GetBoolean("itemFailed") == false
                        && item.GetBoolean("inspectionFailed") == false)
                    {
                        totalResult++;
                        totalResultValue += scoreNumber;
                    }
                }
            }
            // Zero denominators become 1, so an inspection with nothing to count scores 0 instead
            // of NaN. Example: counted weights 1, 2, 3 and 4, with the weight-4 question failed,
            // give Score = 100 × 3 / 4 = 75 and ScoreWithValue = 100 × 6 / 10 = 60.
            if (maxResultValue <= 0) { maxResultValue = 1; }
            if (maxResult <= 0) { maxResult = 1; }
            Score = 100.0 * (totalResult / maxResult);
            ScoreWithValue = 100.0 * (totalResultValue / maxResultValue);
        }

        /// <summary>
        /// Runs checks in a fixed order, and the first failure alerts and returns false. The order
        /// is image count, signature, mandatory answers (skipped when canceled), status, manager,
        /// inspector category, then cancel reason. Only the image check hides the loading overlay
        /// itself; callers hide it for the others.
        /// </summary>
        private bool ValidateData(bool validateManager = false, bool validateStatus = true, bool validateCategory = true)
        {
            if (Helpers.HaveTooManyImages(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id))
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert("Some questions have more than " + Constants.MaxImagesPerQuestion.ToString() + " images.  Go to Search view to find the questions with the excess images to delete them!");
                return false;
            }

            if (InspectorSignature == null)
            {
                UserDialogs.Instance.AlertAsync("Must upload your signature!");
                return false;
            }

            if (!IsCanceled 
                && !Helpers.AreMandatoryOnSubmitCompletedAsync(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id))                
            {
                UserDialogs.Instance.AlertAsync("Must answer required questions!");
                return false;
            }

            if (validateStatus && StatusSelection == 0)
            {
                UserDialogs.Instance.AlertAsync("Must select a status!");
                return false;
            }

            if (validateManager && ManagerEmail == string.Empty && !IsCanceled)
            {
                UserDialogs.Instance.AlertAsync("Must select a manager!");
                return false;
            }

            // A non-manager whose inspector category shows the manager list is blocked from an
            // office submit, unless the inspection is canceled or a Dropbox copy is in progress.
            if (validateCategory && !Model.UserSession.UserCtx.IsManager &&
                ShowManagerList && !IsCanceled && !SwitchCopyToDropbox)
            {
                UserDialogs.Instance.AlertAsync("You cannot send to office based on inspector category");
                return false;
            }

            if (IsCanceled && string.IsNullOrWhiteSpace(CanceledReason))
            {
                UserDialogs.Instance.AlertAsync("Canceled reason cannot be blank.");
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Copies the picked image fully into memory, stores it as the signature and saves it to
        /// the project document, then closes the source stream. A null stream changes nothing.
        /// </summary>
        private void SaveImageStream(Stream stream)
        {
            if (stream != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    InspectorSignature = ms.ToArray();
                    SaveSignature(Model.UserSession.ProjectItem.ProjectDocId);
                }
                stream.Close();
            }
        }

        /// <summary>
        /// Persists InspectorSignature for the given document id. It goes through the attachment
        /// document when UseAttachmentDoc is set, and otherwise becomes an inspectorSignature blob
        /// converted from PNG to JPEG. A missing document shows an alert and nothing is saved. The
        /// id is a parameter so SendToOffice can also sign the other sampling group documents.
        /// </summary>
        private void SaveSignature(string docId)
        {
            if (Model.UserSession.ProjectItem.UseAttachmentDoc)
            {
                Helpers.SaveInspectorSignature(Model.UserSession.DocDatabase, docId.Replace(Constants.DocPrefix, Constants.AttachmentDocPrefix), InspectorSignature);
            }
            else
            {
                using (var doc = Model.UserSession.DocDatabase.GetDocument(docId))
                {
                    if (doc == null)
                    {
                        UserDialogs.Instance.AlertAsync("Unable to find document");
                        return;
                    }
                    using (var doc1 = doc.ToMutable())
                    {
                        var blob = new Blob("mine", Helpers.ConvertPNGToJPEG(InspectorSignature));
                        doc1.SetBlob("inspectorSignature", blob);

                        Model.UserSession.DocDatabase.Save(doc1);
                    }
                }
            }
        }
        
        /// <summary>
        /// Exports the inspection as JSON to DropboxPath. SwitchCopyToDropbox is raised for the
        /// duration and lowered after success or failure. The overlay is hidden either way, and an
        /// error becomes an alert instead of an exception, so SendToOfficeProcessing continues
        /// after a failed copy.
        /// </summary>
        private void CopyToDropbox(bool displayMsg = false)
        {
            try
            {
                SwitchCopyToDropbox = true;
                Helpers.SaveToJson(Model.UserSession.DocDatabase, Constants.DropboxPath, Model.UserSession.ProjectItem.Qqi_Id,
                        Model.UserSession.ProjectItem.UseAttachmentDoc);
                UserDialogs.Instance.HideLoading();
                if (displayMsg)
                {
                    UserDialogs.Instance.Alert("Successfully copied to Dropbox");
                }
            }
            catch (Exception ex1)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(ex1.Message);
            }
            SwitchCopyToDropbox = false;
        }
        /// <summary>
        /// Photo-free variant of CopyToDropbox. It lowers SwitchCopyToDropbox at the end but does
        /// not raise it first.
        /// </summary>
        private void CopyDocOnlyToDropbox(bool displayMsg = false)
        {
            try
            {
                Helpers.SaveToJsonWithoutPhotos(Model.UserSession.DocDatabase, Constants.DropboxPath, Model.UserSession.ProjectItem.Qqi_Id,
                        Model.UserSession.ProjectItem.UseAttachmentDoc);
                UserDialogs.Instance.HideLoading();
                if (displayMsg)
                {
                    UserDialogs.Instance.Alert("Successfully copied to Dropbox");
                }
            }
            catch (Exception ex1)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(ex1.Message);
            }
            SwitchCopyToDropbox = false;
        }

        /// <summary>
        /// Opens the signature page for the document named by DocPrefix plus Qqi_Id. When that page
        /// saves, the bytes become InspectorSignature and are written to the project document.
        /// </summary>
        private void SignDigitalSignature(object obj)
        {
            IsNavigationTo = true;
            InspectionSignatureViewModel model = new InspectionSignatureViewModel(Model.UserSession, Constants.DocPrefix + Model.UserSession.ProjectItem.Qqi_Id.ToString(), false);
            model.Saving += (sender, args) => {
                InspectorSignature = args.Value;
                SaveSignature(Model.UserSession.ProjectItem.ProjectDocId);
            };
            RequestNavigation(model);
        }
        
        /// <summary>
        /// Builds and emails the trade summary on a background task. Summary data is computed once
        /// with ScoreWithValue and mapped into both the subject and the body templates. Detailed
        /// trade content is appended to the body while its LinkedResource entries are collected for
        /// the mail, and the email goes to the current user's username. Any exception ends in a
        /// failure alert, and the overlay is hidden afterwards in both cases.
        /// </summary>
        private void SendTradeSummary(bool displaySuccessMsg = false)
        {
            Task.Run(() =>
            {
                SwitchEmailTradeSummary = true;
                UserDialogs.Instance.ShowLoading("Sending Trade Summary ... Please wait!", MaskType.Black);
                try
                {
                    List<LinkedResource> resources = new List<LinkedResource>();
                    Dictionary<long, string> InitData = Helpers.PopulateTradeSummaryData(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id, ScoreWithValue);
                    InspectionTradeList<InspectionTradeDataModel> listTradeData = Helpers.GetTradeDetailedData(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id);
                    string Subject = Helpers.MapTradeSummaryData(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id, Helpers.TradeSummaryEmailSubjectTemplate(), InitData);
                    string Body = Helpers.MapTradeSummaryData(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id, Helpers.TradeSummaryEmailBodyTemplate(Model.UserSession.ProjectItem.DateScheduled), InitData);
                    Body += Helpers.GetTradeDetailedContent(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id, listTradeData, resources);

                    Helpers.SendEmail(Model.UserSession.UserCtx.Username, Subject, Body, resources);
                    UserDialogs.Instance.AlertAsync("Trade Summary was successfully sent.");
                }
                catch(Exception)
                {
                    UserDialogs.Instance.AlertAsync("Could not email Trade Summary.");
                }
                UserDialogs.Instance.HideLoading();
            });
        }

        /// <summary>
        /// Posts a submit message for this Qqi_Id to the task runner queue with the Azure Storage
        /// Queues client. The text is UTF-8 encoded, then Base64 encoded before sending. The result
        /// is an empty string on success and a user-facing error message on failure, so callers
        /// test for emptiness instead of catching exceptions.
        /// </summary>
        private async Task<string> SendToAzureQueue()
        {
            try
            {
                Azure.Storage.Queues.QueueClient q = new Azure.Storage.Queues.QueueClient(
                   Constants.AzureQueueConnectionStringV2,
                   Constants.TaskRunnerInspectionQueue);

                string newMessage = "{'action':'submit','qqi_Id':" + Model.UserSession.ProjectItem.Qqi_Id.ToString() + "}";
                var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(newMessage);

                await q.SendMessageAsync(System.Convert.ToBase64String(plainTextBytes));
                return string.Empty;
            }
            catch (Exception ex1)
            {
                return "Could not send to office.  " + ex1.Message + ".  Please try again!";
            }
        }

        /// <summary>
        /// Follows the same contract as SendToAzureQueue, but posts an add message to the queue
        /// that Helpers.GetQueueName derives from ManagerEmail.
        /// </summary>
        private async Task<string> SendToManagerAzureQueue()
        {
            try
            {
                string queueName = Helpers.GetQueueName(ManagerEmail);

                Azure.Storage.Queues.QueueClientOptions o = new Azure.Storage.Queues.QueueClientOptions(Azure.Storage.Queues.QueueClientOptions.ServiceVersion.V2020_08_04);
                Azure.Storage.Queues.QueueClient q = new Azure.Storage.Queues.QueueClient(
                   Constants.AzureQueueConnectionStringV2, queueName);

                string newMessage = "{ 'action' : 'add', 'qqi_Id' : " + Model.UserSession.ProjectItem.Qqi_Id.ToString() + " }";
                var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(newMessage);

                await q.SendMessageAsync(System.Convert.ToBase64String(plainTextBytes));
                return string.Empty;
            }
            catch (Exception ex1)
            {
                return "Could not send to manager.  " + ex1.Message + ".  Please try again!";
            }

        }
        
        /// <summary>
        /// Disposes the session model held by the base class and then forces a garbage collection;
        /// the view model should not be used afterwards.
        /// </summary>
        public void Dispose()
        {
            Model.Dispose();
            GC.Collect();
        }
    }
}
