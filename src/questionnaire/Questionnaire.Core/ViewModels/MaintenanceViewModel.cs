/*
 * Backs a maintenance and settings screen. The constructor copies the user context's manager
 * contact, font size, row height and four camera-adjust flags straight into backing fields, so
 * loading saves nothing. After that, each display and camera setter writes through to the user
 * context only when the value actually changes. Three commands run maintenance jobs on the main
 * thread behind a disabled button and a loading dialog: purging documents listed for deletion, and
 * refreshing the master-data and inspector documents. A fourth command opens a manager list, and
 * the selection fills and saves the manager contact fields.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Questionnaire.Core.Util;
using Questionnaire.Core.Models;
using Questionnaire.Core.Helper;
using Acr.UserDialogs;

namespace Questionnaire.Core.ViewModels
{
    public class MaintenanceViewModel : BaseViewModel<MaintenanceModel, CouchbaseContext>, IDisposable
    {
        private bool _enableDeleteInactiveButton = true;
        private bool _enableUpdateMasterDataButton = true;
        private bool _enableUpdateInspectorListButton = true;
        private string _managerEmail = string.Empty;
        private string _managerQueue = string.Empty;
        private string _managerPhone = string.Empty;
        /// <summary>
        /// Kept in a field so the Selected handler stays attached to the list opened by
        /// ShowManagerDropdown; it is replaced each time the list opens.
        /// </summary>
        private DropdownViewModel ManagerViewModel;

        private string _selectedFontSize;
        private string _selectedRowHeight;
        private bool _adjustCameraPortrait;
        private bool _adjustCameraPortraitUpsideDown;
        private bool _adjustCameraLandscapeLeft;
        private bool _adjustCameraLandscapeRight;

        /// <summary>
        /// Each read of a command property builds a new Command bound to the matching method.
        /// </summary>
        public ICommand DeleteInactiveDocCommand
        {
            get
            {
                return new Command(DeleteInactiveDoc);
            }
        }

        public ICommand UpdateMasterDataCommand
        {
            get
            {
                return new Command(UpdateMasterDataDoc);
            }
        }

        public ICommand UpdateInspectorListCommand
        {
            get
            {
                return new Command(UpdateInspectorListDoc);
            }
        }

        public ICommand ShowManagerDropdownCommand
        {
            get
            {
                return new Command(ShowManagerDropdown);
            }
        }

        /// <summary>
        /// Each of the three Enable... flags is cleared while its job runs and set back to true
        /// once the job has finished.
        /// </summary>
        public bool EnableDeleteInactiveButton
        {
            get
            {
                return _enableDeleteInactiveButton;
            }
            set
            {
                SetProperty(ref _enableDeleteInactiveButton, value);
                RaisePropertyChanged("EnableDeleteInactiveButton");
            }
        }

        public bool EnableUpdateMasterDataButton
        {
            get
            {
                return _enableUpdateMasterDataButton;
            }
            set
            {
                SetProperty(ref _enableUpdateMasterDataButton, value);
                RaisePropertyChanged("EnableUpdateMasterDataButton");
            }
        }

        public bool EnableUpdateInspectorListButton
        {
            get
            {
                return _enableUpdateInspectorListButton;
            }
            set
            {
                SetProperty(ref _enableUpdateInspectorListButton, value);
                RaisePropertyChanged("EnableUpdateInspectorListButton");
            }
        }

        /// <summary>
        /// Setting the manager contact fields only updates the view; ManagerViewModel_Selected
        /// saves all three together.
        /// </summary>
        public string ManagerEmail
        {
            get
            {
                return _managerEmail;
            }
            set
            {
                SetProperty(ref _managerEmail, value);
                RaisePropertyChanged("ManagerEmail");
            }
        }

        public string ManagerQueue
        {
            get
            {
                return _managerQueue;
            }
            set
            {
                SetProperty(ref _managerQueue, value);
                RaisePropertyChanged("ManagerQueue");
            }
        }

        public string ManagerPhone
        {
            get
            {
                return _managerPhone;
            }
            set
            {
                SetProperty(ref _managerPhone, value);
                RaisePropertyChanged("ManagerPhone");
            }
        }

        /// <summary>
        /// The font size is kept as text and parsed with Double.Parse before saving, so "14" is
        /// saved as 14.0. The constructor's ToString and this parse both use the current culture,
        /// so a loaded value parses back. The equality check skips the save when the same string is
        /// set again.
        /// </summary>
        public string SelectedFontSize
        {
            get
            {
                return _selectedFontSize;
            }
            set
            {
                if (_selectedFontSize != value)
                {
                    SetProperty(ref _selectedFontSize, value);
                    RaisePropertyChanged("SelectedFontSize");
                    Model.UserSession.UserCtx.SaveTextFontSize(Double.Parse(_selectedFontSize));
                }
            }
        }

        /// <summary>
        /// Follows the same write-through rule as SelectedFontSize, saving the parsed row height.
        /// </summary>
        public string SelectedRowHeight
        {
            get
            {
                return _selectedRowHeight;
            }
            set
            {
                if (_selectedRowHeight != value)
                {
                    SetProperty(ref _selectedRowHeight, value);
                    RaisePropertyChanged("SelectedRowHeight");
                    Model.UserSession.UserCtx.SaveRowHeight(Double.Parse(_selectedRowHeight));
                }
            }
        }

        /// <summary>
        /// Each camera-adjust flag is saved to the user context only on an actual change, so
        /// rebinding the same value causes no save.
        /// </summary>
        public bool AdjustCameraPortrait
        {
            get
            {
                return _adjustCameraPortrait;
            }
            set
            {
                if (_adjustCameraPortrait != value)
                {
                    SetProperty(ref _adjustCameraPortrait, value);
                    RaisePropertyChanged("AdjustCameraPortrait");
                    Model.UserSession.UserCtx.SaveAdjustCameraPortrait(_adjustCameraPortrait);
                }
            }
        }

        public bool AdjustCameraPortraitUpsideDown
        {
            get
            {
                return _adjustCameraPortraitUpsideDown;
            }
            set
            {
                if (_adjustCameraPortraitUpsideDown != value)
                {
                    SetProperty(ref _adjustCameraPortraitUpsideDown, value);
                    RaisePropertyChanged("AdjustCameraPortraitUpsideDown");
                    Model.UserSession.UserCtx.SaveAdjustCameraPortraitUpsideDown(_adjustCameraPortraitUpsideDown);
                }
            }
        }

        public bool AdjustCameraLandscapeLeft
        {
            get
            {
                return _adjustCameraLandscapeLeft;
            }
            set
            {
                if (_adjustCameraLandscapeLeft != value)
                {
                    SetProperty(ref _adjustCameraLandscapeLeft, value);
                    RaisePropertyChanged("AdjustCameraLandscapeLeft");
                    Model.UserSession.UserCtx.SaveAdjustCameraLandscapeLeft(_adjustCameraLandscapeLeft);
                }
            }
        }

        public bool AdjustCameraLandscapeRight
        {
            get
            {
                return _adjustCameraLandscapeRight;
            }
            set
            {
                if (_adjustCameraLandscapeRight != value)
                {
                    SetProperty(ref _adjustCameraLandscapeRight, value);
                    RaisePropertyChanged("AdjustCameraLandscapeRight");
                    Model.UserSession.UserCtx.SaveAdjustCameraLandscapeRight(_adjustCameraLandscapeRight);
                }
            }
        }

        /// <summary>
        /// Writes backing fields rather than properties, so loading raises no change notification
        /// and calls none of the Save... methods. EnableDeleteInactiveButton is already true from
        /// its initializer.
        /// </summary>
        public MaintenanceViewModel(CouchbaseContext session) : base(session)
        {
            EnableDeleteInactiveButton = true;
            _managerEmail = Model.UserSession.UserCtx.ManagerEmail;
            _managerQueue = Model.UserSession.UserCtx.ManagerQueue;
            _managerPhone = Model.UserSession.UserCtx.ManagerPhone;
            _selectedFontSize = Model.UserSession.UserCtx.TextFontSize.ToString(); ;
            _selectedRowHeight = Model.UserSession.UserCtx.RowHeight.ToString(); ;
            _adjustCameraPortrait = Model.UserSession.UserCtx.AdjustCameraPortrait;
            _adjustCameraPortraitUpsideDown = Model.UserSession.UserCtx.AdjustCameraPortraitUpsideDown;
            _adjustCameraLandscapeLeft = Model.UserSession.UserCtx.AdjustCameraLandscapeLeft;
            _adjustCameraLandscapeRight = Model.UserSession.UserCtx.AdjustCameraLandscapeRight;
        }

        /// <summary>
        /// Runs on the main thread: disables the button, shows the loading mask, and purges
        /// synchronously through RemoveDocuments. It then re-enables the button and reports how
        /// many documents were removed, including a count of 0.
        /// </summary>
        public void DeleteInactiveDoc()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                EnableDeleteInactiveButton = false;
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Deleting inactive documents ... Please wait!", MaskType.Black);
                int numOfDocsDeleted = RemoveDocuments();
                EnableDeleteInactiveButton = true;
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                Acr.UserDialogs.UserDialogs.Instance.Alert($"Successfully deleted {numOfDocsDeleted} documents!", null, null);
            });
        }

        /// <summary>
        /// Refreshes the master-data document first and then recomputes the user's manager flag.
        /// The order matters because the flag is read from the document just updated.
        /// </summary>
        public void UpdateMasterDataDoc()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                EnableUpdateMasterDataButton = false;
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Updating Master Data document ... Please wait!", MaskType.Black);
                Helpers.UpdateMasterDataFromAzureStorage(Model.UserSession.DocDatabase, Constants.DocMasterData);
                Model.UserSession.UserCtx.SetIsManager(Helpers.IsUserManger(Model.UserSession.DocDatabase, Constants.DocMasterData));
                EnableUpdateMasterDataButton = true;
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                Acr.UserDialogs.UserDialogs.Instance.Alert($"Successfully update Master Data document!", null, null);
            });
        }

        /// <summary>
        /// Uses the same flow as UpdateMasterDataDoc but targets the inspectors document and leaves
        /// the manager flag unchanged.
        /// </summary>
        public void UpdateInspectorListDoc()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                EnableUpdateInspectorListButton = false;
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Updating Master Data document ... Please wait!", MaskType.Black);
                Helpers.UpdateMasterDataFromAzureStorage(Model.UserSession.DocDatabase, Constants.DocInspectors);
                EnableUpdateInspectorListButton = true;
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                Acr.UserDialogs.UserDialogs.Instance.Alert($"Successfully update Master Data document!", null, null);
            });
        }

        /// <summary>
        /// Clears the session's current project before building the manager query, then opens a
        /// dropdown of managers for the maintenance type; ManagerViewModel_Selected handles the
        /// choice.
        /// </summary>
        void ShowManagerDropdown()
        {
            IsNavigationTo = true;
            Model.UserSession.ProjectItem = null;
            var query = new DropdownManagerQuery<DropdownCellModel>(Model.UserSession, 0, Constants.MaintenanceType, "managers", 0);
            ManagerViewModel = new DropdownViewModel(Model.UserSession, query, 0, "managers", false, string.Empty);
            ManagerViewModel.Selected += ManagerViewModel_Selected;
            RequestNavigation(ManagerViewModel);
        }

        /// <summary>
        /// The selection's Text is the manager e-mail, and its OtherOptionText holds queue and
        /// phone joined by '|', queue first: "Q1|1234" gives queue "Q1" and phone "1234". The three
        /// values are set on the main thread so bindings update, then saved together.
        /// </summary>
        void ManagerViewModel_Selected(object sender, global::Questionnaire.Core.Helper.EventArgs<DropdownCellModel> e)
        {
            var ret = e.Value;
            Device.BeginInvokeOnMainThread(() =>
            {
                var temp = ret.OtherOptionText.Split('|');
                ManagerEmail = ret.Text;
                ManagerQueue = temp[0];
                ManagerPhone = temp[1];
                Model.UserSession.UserCtx.SaveMyManager(ManagerEmail, ManagerQueue, ManagerPhone);
            });
        }

        /// <summary>
        /// Purges the documents whose numeric ids are listed in the "docToDelete" array of the
        /// user's gateway document, and returns how many were purged. A missing gateway document
        /// shows an alert and returns 0, and a missing array also gives 0.
        /// </summary>
        private int RemoveDocuments()
        {
            int numOfDocsDeleted = 0;
            string docId = Constants.GatewayDocPrefix + UserContext.Instance.Username;
            // The gateway document is disposed when the method leaves this block, including
            // through the early return.
            using (var gatewayDoc = Model.UserSession.DocDatabase.GetDocument(docId))
            {
                if (gatewayDoc == null)
                {
                    UserDialogs.Instance.Alert("Document was not found!");
                    return 0;
                }

                Couchbase.Lite.ArrayObject toDeleteDocsModel = gatewayDoc.Contains("docToDelete") ? gatewayDoc.GetArray("docToDelete") : null;

                if (toDeleteDocsModel != null)
                {
                    for (int n = 0; n < toDeleteDocsModel.Count; n++)
                    {
                        // Each entry is read as a long and appended to DocPrefix, so entry 42
                        // becomes DocPrefix followed by "42".
                        string key = Constants.DocPrefix + toDeleteDocsModel.GetLong(n);
                        using (var doc = Model.UserSession.DocDatabase.GetDocument(key))
                        {
                            //To confirm all inspections completed
                            if (doc != null && Helpers.AllSampleInspectionsCompleted(Model.UserSession.DocDatabase, doc))
                            {
                                // A listed document is purged and counted only if it exists and
                                // all its sample inspections are completed. Any other entry is
                                // skipped, and the array itself is left unchanged.
                                Model.UserSession.DocDatabase.Purge(key);
                                numOfDocsDeleted++;
                            }
                        }
                    }
                }
            }

            return numOfDocsDeleted;
        }

        /// <summary>
        /// Disposes the model and then forces a full garbage collection.
        /// </summary>
        public void Dispose()
        {
            Model.Dispose();
            GC.Collect();
        }
    }
}
