/*
 * Backs the inspection list screen. It loads inspection rows from the local document database into
 * ProjectList, and it offers two popup menus: a main menu and a per-row long-press menu. Their
 * buttons open other view models or run sampling, sort, signature and queue actions. Refreshing
 * sends an inquiry to a task-runner queue, then drains the user's Azure storage queue, applying
 * each JSON action to the local database and logging a line in MessageList. Init must run first,
 * since nearly every member reads Session, and Session.ProjectItem acts as the shared current row
 * that menus set before handlers, Model calls or other view models read it. Bound collections
 * change through Device.BeginInvokeOnMainThread, while long work and blocking dialogs run on
 * Task.Run threads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Input;
using System.Text;
using System.Linq;
using System.Net.Mail;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.PopupLayout;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Azure.Storage.Queues;
using Azure.Storage.Queues.Models;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using Questionnaire.Core.Util;
using Questionnaire.Core.Models;
using Questionnaire.Core.Helper;
using Questionnaire.Core.CustomControls;

namespace Questionnaire.Core.ViewModels
{
    public sealed class ProjectViewModel : BaseViewModel<ProjectModel>, IDisposable
	{
		/// <summary>
		/// Current popups. Each handler dismisses the popup and sets its field to null, and the
		/// null checks stop a second dismissal of the same popup.
		/// </summary>
		SfPopupLayout PopupMain;
		SfPopupLayout PopupItemHolding;
		/// <summary>
		/// Menu buttons are recreated whenever a popup template is built, so these fields refer to
		/// the buttons of the most recently built menu. The Opening and Closing handlers attach and
		/// detach their Clicked handlers.
		/// </summary>
		Button BtnLogin;
        private HyperlinkLabel BtnUpgrade;
        Button BtnProject;
        Button BtnSortByGroupBy;
        Button BtnSortByInspectors;
        Button BtnSortById;
        Button BtnSortBySchedDate;
        Button BtnMySignature;
        Button BtnMaintenance;
        Button BtnCopyToDevice;
        Button BtnCleanupRequest;
        Button BtnQuit;
        Button BtnCancel;
        Button BtnConfirm;
        Button BtnCustomerSMS;
        Button BtnPickNextSample;
        Button BtnAutoPassSample;
        Button BtnAutoFaillSample;
        Button BtnFixSamplingGroup;
        Button BtnSetSamplingTestLot;
        Button BtnResetToSampleLot;
        Button BtnCorrectionRequest;
        Button BtnSwapInspection;
        Button BtnTransferToOther;

        /// <summary>
        /// Each read returns a new Command, and DisplayMainMenu builds a fresh popup on every call.
        /// </summary>
        public ICommand MenuCommand
        {
            get { return new Command(DisplayMainMenu); }
        }

        /// <summary>
        /// The long-press handler receives Syncfusion's ItemHoldingEventArgs, from which
        /// DisplayItemHoldingMenu takes the held row and the touch position.
        /// </summary>
        public ICommand ItemHoldingCommand
        {
            get { return new Command<ItemHoldingEventArgs>(item => DisplayItemHoldingMenu(item)); }
        }

        public ICommand ItemTappedCommand
        {
			get { return new Command<ProjectListCellModel>(item => StartProject(item)); }
        }
        
        /// <summary>
        /// Refresh runs GetInspections on a thread-pool thread through RefreshProjectsV2Async.
        /// </summary>
        public ICommand RefreshProjectCommand
        {
            get { return new Command(async () =>
            {
				await RefreshProjectsV2Async();
            }); }
        }

        public ICommand CancelProjectCommand
        {
            get { return new Command<ProjectListCellModel>(item => CancelProject(item)); }
        }

        public ICommand ConfirmActionCommand
        {
			get { return new Command<ProjectListCellModel>(item => ConfirmAction(item)); }
        }

        /// <summary>
        /// A display label rather than a bool. It reads "Manager? No" until Init assigns Session,
        /// and it is re-raised after Init and after a setUserInfo queue message.
        /// </summary>
        public string IsManager
        {
            get
            {
                if (Session == null)
                    return "Manager? No";

                return "Manager? " + (Session.UserCtx.IsManager ? "Yes" : "No");
            }
        }

		/// <summary>
		/// Reads Session without a null check, so bindings must not evaluate it before Init.
		/// RefreshProjectsV2Async re-raises it together with RowHeight.
		/// </summary>
		public double TextFontSize
		{
			get { return Session.UserCtx.TextFontSize; }
		}

		public double RowHeight
		{
			get { return Session.UserCtx.RowHeight; }
		}

        /// <summary>
        /// Parsed from the platform version string on every read; for example "2.5" gives 2.5m.
        /// StartProject compares it with each row's DocVersion and MinAppVersion, and a string that
        /// decimal.Parse cannot read throws.
        /// </summary>
        public decimal AppVersion
        {
            get
            {
                return decimal.Parse(Xamarin.Forms.DependencyService.Get<IAppVersion>().GetVersion());
            }
        }

        public string AppVesionStr
        {
            get { return "Version " + AppVersion.ToString(); }
        }

        public CouchbaseContext Session { get; set; }
		/// <summary>
		/// Toggled by the main menu's first button. It is passed to Model.GetProjectItems and also
		/// chooses that button's label.
		/// </summary>
		bool CompletedInspections { get; set; }
		public ObservableCollection<ProjectListCellModel> ProjectList { get; set; } = new ObservableCollection<ProjectListCellModel>();
		public ObservableCollection<MessageModel> MessageList { get; } = new ObservableCollection<MessageModel>();

		bool _showMessage;
		public bool ShowMessage
		{
			get { return _showMessage; }
			set
			{
				SetProperty(ref _showMessage, value);
				RaisePropertyChanged("ShowMessage");
			}
		}

		//Control that needs to be updated after replication
		Syncfusion.ListView.XForms.SfListView MainListView { get; set; }
		/// <summary>
		/// Message list control; AddMessage scrolls it after each new entry.
		/// </summary>
		ListView CtrlMsgList { get; set; }
		int ReplicationCount { get; set; }

		bool _enableRefreshButton = true;
		public bool EnableRefreshButton
		{
			get { return _enableRefreshButton; }
			set
			{
				SetProperty(ref _enableRefreshButton, value);
				RaisePropertyChanged("EnableRefreshButton");
			}
		}

		bool _enableGetJobsButton = true;
		public bool EnableGetJobsButton
		{
			get { return _enableGetJobsButton; }
			set
			{
				SetProperty(ref _enableGetJobsButton, value);
				RaisePropertyChanged("EnableGetJobsButton");
			}
		}

		bool _enableStopSyncButton = false;
		public bool EnableStopSyncButton
		{
			get { return _enableStopSyncButton; }
			set
			{
				SetProperty(ref _enableStopSyncButton, value);
				RaisePropertyChanged("EnableStopSyncButton");
			}
		}

		bool _replicationError = false;
		public bool ReplicationError
		{
			get { return _replicationError; }
			set
			{
				SetProperty(ref _replicationError, value);
				RaisePropertyChanged("ReplicationError");
			}
		}

		bool IsSubmitting { get; set; }

		bool _badSignal = false;
		public bool BadSignal
		{
			get
			{
				return _badSignal;
			}
			set
			{
				SetProperty(ref _badSignal, value);
				RaisePropertyChanged("BadSignal");
			}
		}

		/// <summary>
		/// When false, setting SyncOn skips saving to the database. Init clears it while loading
		/// the stored value, so the load is not written back.
		/// </summary>
		bool ProcessEent = true;
		bool _syncOn;
		public bool SyncOn
		{
			get
			{
				return _syncOn;
			}
			set
			{
				SetProperty(ref _syncOn, value);
				RaisePropertyChanged("SyncOn");
				if (ProcessEent)
				{
					// Persists the flag to the gateway document keyed by the prefix plus the
					// username.
					Helpers.SaveSyncOn(Session.DocDatabase, Constants.GatewayDocPrefix + Session.UserCtx.Username, _syncOn);
				}
			}
		}

		bool _submitOn = true;
		public bool SubmitOn
		{
			get
			{
				return _submitOn;
			}
			set
			{
				SetProperty(ref _submitOn, value);
				RaisePropertyChanged("SubmitOn");
			}
		}

		double _progressValue;
		public double ProgressValue
		{
			get { return _progressValue; }
			set
			{
				SetProperty(ref _progressValue, value);
				RaisePropertyChanged("ProgressValue");
			}
		}

		bool _progressVisible;
		public bool ProgressVisible
		{
			get { return _progressVisible; }
			set
			{
				SetProperty(ref _progressVisible, value);
				RaisePropertyChanged("ProgressVisible");
			}
		}

		public ProjectViewModel()
		{

        }

        /// <summary>
        /// Takes Session from the AppViewModel bound to the application and re-raises IsManager now
        /// that Session exists. It also keeps the two list controls for later updates.
        /// </summary>
        public void Init(Syncfusion.ListView.XForms.SfListView ctrlMainList, ListView ctrlMsgList)
        {
            Session = ((Questionnaire.Core.ViewModels.AppViewModel)Xamarin.Forms.Application.Current.BindingContext).Session;
            RaisePropertyChanged("IsManager");
            ProcessEent = false;
            SyncOn = Session.UserCtx.SyncOn;
            ProcessEent = true;

            MainListView = ctrlMainList;
			CtrlMsgList = ctrlMsgList;
        }

		void DisplayMainMenu()
		{
			// A new popup and template are built each time, so the button fields are replaced
			// before PopupMain_Opening attaches handlers to them.
			PopupMain = Helpers.CreatePopupLayout(CreatePopupMainTemplate(), Constants.MainMenuWidth, Constants.MainMenuHeight);
			PopupMain.Opening += PopupMain_Opening;
			PopupMain.Closing += PopupMain_Closing;
			PopupMain.Show(55, 35);
		}

		void DisplayItemHoldingMenu(ItemHoldingEventArgs args)
		{
			// Stored first because CreatePopupItemHoldingTemplate reads Session.ProjectItem to
			// enable buttons, and every item-menu handler acts on it.
			Session.ProjectItem = (args).ItemData as ProjectListCellModel;

			PopupItemHolding = Helpers.CreatePopupLayout(CreatePopupItemHoldingTemplate(), Constants.ItemHoldingMenuWidth, Constants.ItemHoldingMenuHeight);
			PopupItemHolding.Opening += PopupItemHolding_Opening;
			PopupItemHolding.Closing += PopupItemHolding_Closing;

			// Centers the menu vertically on the touch point with a floor of 25. With a menu
			// height of 300, a hold at Y=400 gives 250, while a hold at Y=100 gives -50, which is
			// raised to 25.
			var topMargin = (args).Position.Y - Constants.ItemHoldingMenuHeight / 2d;
			topMargin = topMargin < 25 ? 25 : topMargin;
			PopupItemHolding.Show(100, topMargin);
		}

		/// <summary>
		/// Each handler added here is removed in PopupMain_Closing. Replication Status and About
		/// are wired when the template is built instead.
		/// </summary>
		void PopupMain_Opening(object sender, Syncfusion.XForms.Core.CancelEventArgs e)
		{
			BtnLogin.Clicked += BtnLogin_Clicked;
            BtnProject.Clicked += BtnProject_Clicked;
            BtnSortByGroupBy.Clicked += BtnSortByGroupBy_Clicked;
            BtnSortByInspectors.Clicked += BtnSortByInspectors_Clicked;
            BtnSortById.Clicked += BtnSortById_Clicked;
            BtnSortBySchedDate.Clicked += BtnSortBySchedDate_Clicked;
            BtnMySignature.Clicked += BtnMySignature_Clicked;
            BtnMaintenance.Clicked += BtnMaintenance_Clicked;
            BtnCopyToDevice.Clicked += BtnCopyToDevice_Clicked;
            BtnCleanupRequest.Clicked += BtnCleanupRequest_Clicked;
            BtnQuit.Clicked += BtnQuit_Clicked;
		}

		/// <summary>
		/// Same pairing for the item menu: PopupItemHolding_Closing removes each handler added
		/// here.
		/// </summary>
		void PopupItemHolding_Opening(object sender, Syncfusion.XForms.Core.CancelEventArgs e)
		{
            BtnCancel.Clicked += BtnCancel_Clicked;
			BtnConfirm.Clicked += BtnConfirm_Clicked;
            BtnCorrectionRequest.Clicked += BtnCorrectionRequest_Clicked;
            BtnCustomerSMS.Clicked += BtnCustomerSMS_Clicked;
            BtnPickNextSample.Clicked += BtnPickNextSample_Clicked;
            BtnAutoPassSample.Clicked += BtnAutoPassSample_Clicked;
            BtnAutoFaillSample.Clicked += BtnAutoFaillSample_Clicked;
            BtnFixSamplingGroup.Clicked += BtnFixSamplingGroup_Clicked;
            BtnSetSamplingTestLot.Clicked += BtnSetSamplingTestLot_Clicked;
            BtnResetToSampleLot.Clicked += BtnResetToSampleLot_Clicked;
            BtnSwapInspection.Clicked += BtnSwapInspection_Clicked;
            BtnTransferToOther.Clicked += BtnTransferToOther_Clicked;
        }

		private void PopupMain_Closing(object sender, Syncfusion.XForms.Core.CancelEventArgs e)
		{
			BtnLogin.Clicked -= BtnLogin_Clicked;
            BtnProject.Clicked -= BtnProject_Clicked;
            BtnSortByGroupBy.Clicked -= BtnSortByGroupBy_Clicked;
            BtnSortByInspectors.Clicked -= BtnSortByInspectors_Clicked;
            BtnSortById.Clicked -= BtnSortById_Clicked;
            BtnSortBySchedDate.Clicked -= BtnSortBySchedDate_Clicked;
            BtnMySignature.Clicked -= BtnMySignature_Clicked;
            BtnMaintenance.Clicked -= BtnMaintenance_Clicked;
            BtnCopyToDevice.Clicked -= BtnCopyToDevice_Clicked;
            BtnCleanupRequest.Clicked -= BtnCleanupRequest_Clicked;
            BtnQuit.Clicked -= BtnQuit_Clicked;
        }

		private void PopupItemHolding_Closing(object sender, Syncfusion.XForms.Core.CancelEventArgs e)
		{
            BtnCancel.Clicked -= BtnCancel_Clicked;
			BtnConfirm.Clicked -= BtnConfirm_Clicked;
            BtnCorrectionRequest.Clicked -= BtnCorrectionRequest_Clicked;
            BtnCustomerSMS.Clicked -= BtnCustomerSMS_Clicked;
            BtnPickNextSample.Clicked -= BtnPickNextSample_Clicked;
            BtnAutoPassSample.Clicked -= BtnAutoPassSample_Clicked;
            BtnAutoFaillSample.Clicked -= BtnAutoFaillSample_Clicked;
            BtnFixSamplingGroup.Clicked -= BtnFixSamplingGroup_Clicked;
            BtnSetSamplingTestLot.Clicked -= BtnSetSamplingTestLot_Clicked;
            BtnResetToSampleLot.Clicked -= BtnResetToSampleLot_Clicked;
            BtnSwapInspection.Clicked -= BtnSwapInspection_Clicked;
            BtnTransferToOther.Clicked -= BtnTransferToOther_Clicked;
        }

        DataTemplate CreatePopupMainTemplate()
		{
			// All main-menu buttons go into one StackLayout, and the DataTemplate returns that
			// same layout instance.
			StackLayout layout = Helpers.CreatePopupStackLayout();

            BtnUpgrade = Helpers.CreatePopupHyperlinkLabel("Upgrade", "https://upgrade.example");
            layout.Children.Add(BtnUpgrade);

            // The label names the other list; while CompletedInspections is false it reads
            // "Completed Inspections".
            BtnProject = Helpers.CreatePopupButton(CompletedInspections ? "Open Inspections" : "Completed Inspections");
            layout.Children.Add(BtnProject);

            BtnSortByGroupBy = Helpers.CreatePopupButton("Sort by Divisions");
            layout.Children.Add(BtnSortByGroupBy);

            BtnSortByInspectors = Helpers.CreatePopupButton("Sort by Inspectors");
            layout.Children.Add(BtnSortByInspectors);

            BtnSortById = Helpers.CreatePopupButton("Sort by ID");
            layout.Children.Add(BtnSortById);

            BtnSortBySchedDate = Helpers.CreatePopupButton("Sort by Scheduled Date");
            layout.Children.Add(BtnSortBySchedDate);

            BtnMySignature = Helpers.CreatePopupButton("My Signature");
            layout.Children.Add(BtnMySignature);

            BtnMaintenance = Helpers.CreatePopupButton("Maintenance");
            layout.Children.Add(BtnMaintenance);

            var btnReplication = Helpers.CreatePopupButton("Replication Status");
            btnReplication.Clicked += BtnReplication_Clicked;
            layout.Children.Add(btnReplication);

            var btnAbout = Helpers.CreatePopupButton("About");
            // About clears PopupMain itself, because it is not paired with the Opening and Closing
            // handlers.
            btnAbout.Clicked += (sender, e) =>
            {
                PopupMain.Dismiss();
                PopupMain = null;
                RequestNavigation(new AboutViewModel());
            };
            layout.Children.Add(btnAbout);

            BtnCopyToDevice = Helpers.CreatePopupButton("Copy Inspections To This Tablet");
            layout.Children.Add(BtnCopyToDevice);

            BtnCleanupRequest = Helpers.CreatePopupButton("Cleanup Request");
            layout.Children.Add(BtnCleanupRequest);

            layout.Children.Add(Helpers.CreatePopupLabel("--------------------------------"));

            BtnLogin = Helpers.CreatePopupButton("Login");
            layout.Children.Add(BtnLogin);

            BtnQuit = Helpers.CreatePopupButton("Exit");
            layout.Children.Add(BtnQuit);

            DataTemplate popupContent = new DataTemplate(() =>
			{
				return layout;
			});

			return popupContent;
		}

		DataTemplate CreatePopupItemHoldingTemplate()
		{
			StackLayout layout = Helpers.CreatePopupStackLayout();

			BtnCancel = Helpers.CreatePopupButton("Cancel/NRI Inspection");
			layout.Children.Add(BtnCancel);

			BtnConfirm = Helpers.CreatePopupButton("Confirm to Request");
			layout.Children.Add(BtnConfirm);

			layout.Children.Add(Helpers.CreatePopupLabel("--------------------------------"));

			BtnCorrectionRequest = Helpers.CreatePopupButton("Correction Request");
			layout.Children.Add(BtnCorrectionRequest);
			// Enable rules read the held row. Correction is enabled only when the status equals
			// Reviewed, and swap only when the status is neither Reviewed nor Received.
			BtnCorrectionRequest.IsEnabled = Session.ProjectItem.Status == Constants.Reviewed;

			BtnSwapInspection = Helpers.CreatePopupButton("Swap Inspections");
			layout.Children.Add(BtnSwapInspection);
			BtnSwapInspection.IsEnabled = Session.ProjectItem.Status != Constants.Reviewed && Session.ProjectItem.Status != Constants.Received;

			BtnTransferToOther = Helpers.CreatePopupButton("Transfer Inspection To Other");
			layout.Children.Add(BtnTransferToOther);

			layout.Children.Add(Helpers.CreatePopupLabel("--------------------------------"));

            BtnCustomerSMS = Helpers.CreatePopupButton("Text CM ETA");
            layout.Children.Add(BtnCustomerSMS);

            layout.Children.Add(Helpers.CreatePopupLabel("--------------------------------"));

            BtnPickNextSample = Helpers.CreatePopupButton("Set Next Sample");
            layout.Children.Add(BtnPickNextSample);

            BtnAutoPassSample = Helpers.CreatePopupButton("Auto Pass Sample");
            layout.Children.Add(BtnAutoPassSample);

            BtnAutoFaillSample = Helpers.CreatePopupButton("Auto Fail Sample");
            layout.Children.Add(BtnAutoFaillSample);

            BtnFixSamplingGroup = Helpers.CreatePopupButton("Fix Sampling Group");
            layout.Children.Add(BtnFixSamplingGroup);
            // Enabled only when the row has no positive sampling group id.
            BtnFixSamplingGroup.IsEnabled = Session.ProjectItem.SamplingGrpId <= 0;

            BtnSetSamplingTestLot = Helpers.CreatePopupButton("Set Sampling Test Lot");
            layout.Children.Add(BtnSetSamplingTestLot);
			// These two ask Model whether the action applies to this row in the local database.
			// The check is made once, when the menu is built.
			BtnSetSamplingTestLot.IsEnabled = Model.CanSetSamplingTestLot(Session.DocDatabase, Session.ProjectItem);

            BtnResetToSampleLot = Helpers.CreatePopupButton("Reset To Sample Lot");
            layout.Children.Add(BtnResetToSampleLot);
			BtnResetToSampleLot.IsEnabled = Model.CanResetToSampleLot(Session.DocDatabase, Session.ProjectItem);

			DataTemplate popupContent = new DataTemplate(() =>
			{
				return layout;
			});

			return popupContent;
		}

		/// <summary>
		/// Every item-menu handler dismisses and drops the popup before acting on
		/// Session.ProjectItem.
		/// </summary>
		void BtnCancel_Clicked(object sender, EventArgs e)
		{
			// Dismiss and destroy popup
			if (PopupItemHolding != null)
			{
				PopupItemHolding.Dismiss();
				PopupItemHolding = null;
			}

            CancelProject(Session.ProjectItem);
		}

		void BtnConfirm_Clicked(object sender, EventArgs e)
		{
			// Dismiss and destroy popup
			if (PopupItemHolding != null)
			{
				PopupItemHolding.Dismiss();
				PopupItemHolding = null;
			}

            ConfirmAction(Session.ProjectItem);
		}

        void BtnCorrectionRequest_Clicked(object sender, EventArgs e)
        {
            // Dismiss and destroy popup
            if (PopupItemHolding != null)
            {
                PopupItemHolding.Dismiss();
                PopupItemHolding = null;
            }

            // The alert is shown after the call returns, whether or not SendCorrectionRequest
            // queued a message; it only sends when the open-document list is non-empty.
            SendCorrectionRequest(Session.ProjectItem.Qqi_Id);

            Device.BeginInvokeOnMainThread(() => {
                UserDialogs.Instance.AlertAsync("Correct request has been submitted.  Please refresh in 10 minutes to get back the inspection.", "Information");
            });
        }

        void BtnSwapInspection_Clicked(object sender, EventArgs e)
        {
            // Dismiss and destroy popup
            if (PopupItemHolding != null)
            {
                PopupItemHolding.Dismiss();
                PopupItemHolding = null;
            }

            // The swap query is scoped to the held inspection's id and recipe.
            var query = new SwapInspectionsQuery<SwapInspectionsCellModel>(Session, Session.ProjectItem.Qqi_Id, Session.ProjectItem.RecipeId);
            RequestNavigation(new SwapInspectionsViewModel(Session, query));
        }

        void BtnTransferToOther_Clicked(object sender, EventArgs e)
        {
            // Dismiss and destroy popup
            if (PopupItemHolding != null)
            {
                PopupItemHolding.Dismiss();
                PopupItemHolding = null;
            }

            var query = new TransferInspectionQuery<TransferInspectionCellModel>(Session, Session.ProjectItem.Qqi_Id);
            RequestNavigation(new TransferInspectionViewModel(Session, query));
        }

        void BtnCustomerSMS_Clicked(object sender, EventArgs e)
		{
			// Dismiss and destroy popup
			if (PopupItemHolding != null)
			{
				PopupItemHolding.Dismiss();
				PopupItemHolding = null;
			}

			RequestNavigation(new TextCMViewModel(Session));
		}

		void BtnPickNextSample_Clicked(object sender, EventArgs e)
		{
			// Dismiss and destroy popup
			if (PopupItemHolding != null)
			{
				PopupItemHolding.Dismiss();
				PopupItemHolding = null;
			}

            // Runs off the UI thread because ConfirmErrorMessage blocks on the dialog result. The
            // loading mask is hidden on both branches before anything else is shown.
            Task.Run(() => {
                UserDialogs.Instance.ShowLoading("Copying failed items from first test sampling inspection.\n\nPlease wait!", MaskType.Black);
                string errMsg = Model.SetNextSampleInspection(Session.DocDatabase, Session.ProjectItem);
                if (!string.IsNullOrEmpty(errMsg))
                {
                    UserDialogs.Instance.HideLoading();
                    ConfirmErrorMessage(errMsg);
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    // GetAwaiter() does not wait; FetchProjectsAsync posts the list rebuild to the
                    // UI thread and returns.
                    FetchProjectsAsync().GetAwaiter();
                }
            });
        }

        /// <summary>
        /// Blocks the calling thread until the user answers, which is why every caller here runs it
        /// inside a Task.Run body. Choosing Fix runs FixSamplingGroup; Close does nothing further.
        /// </summary>
        void ConfirmErrorMessage(string msg)
		{
			msg += "\n\nClick on \"Fix\" if the error message is not correct.";
			var confirmConfig = new ConfirmConfig
			{
				Message = msg,
				OkText = "Fix",
				CancelText = "Close"
			};

			var result = UserDialogs.Instance.ConfirmAsync(confirmConfig).GetAwaiter().GetResult();
			if (result)
			{
				FixSamplingGroup();
			}
		}

		/// <summary>
		/// Fetches the sampling group synchronously using the row's group and inspection ids. Only
		/// a result with a positive id changes the row: SamplingGrp is set first because
		/// UpdateSamlingGrp receives it, its return becomes TestLotOrder, and the id is stored
		/// last.
		/// </summary>
		void FixSamplingGroup()
        {
            var grp = Model.GetSamplingGrp(Session.ProjectItem.SamplingGrpId, Session.ProjectItem.Qqi_Id).GetAwaiter().GetResult();
			if (grp.SamplingGrpId > 0)
			{
				Session.ProjectItem.SamplingGrp = Model.ToSamplingGrpArray(grp.SamplingGrp);
				Session.ProjectItem.TestLotOrder = Model.UpdateSamlingGrp(Session.DocDatabase, Session.ProjectItem.SamplingGrp, grp, Session.ProjectItem.Qqi_Id);
				Session.ProjectItem.SamplingGrpId = grp.SamplingGrpId;
			}
		}

		void BtnAutoPassSample_Clicked(object sender, EventArgs e)
		{
			// Dismiss and destroy popup
			if (PopupItemHolding != null)
			{
				PopupItemHolding.Dismiss();
				PopupItemHolding = null;
			}

			// On success the submit screen opens on the UI thread with false, whereas
			// CancelProject opens the same view model with true.
			Task.Run(() =>
			{
				string errMsg = Model.SetAutoPassInspection(Session.DocDatabase, Session.ProjectItem);
				if (!string.IsNullOrEmpty(errMsg))
				{
					ConfirmErrorMessage(errMsg);
				}
				else
				{
					Device.BeginInvokeOnMainThread(() => {
                        RequestNavigation(new SubmitViewModel(Session, false));
                    });
				}
			});
		}

		/// <summary>
		/// Mirrors auto-pass but calls SetAutoFailInspection.
		/// </summary>
		void BtnAutoFaillSample_Clicked(object sender, EventArgs e)
		{
			// Dismiss and destroy popup
			if (PopupItemHolding != null)
			{
				PopupItemHolding.Dismiss();
				PopupItemHolding = null;
			}

			Task.Run(() =>
			{
				string errMsg = Model.SetAutoFailInspection(Session.DocDatabase, Session.ProjectItem);
				if (!string.IsNullOrEmpty(errMsg))
				{
					ConfirmErrorMessage(errMsg);
				}
				else
				{
                    Device.BeginInvokeOnMainThread(() => {
                        RequestNavigation(new SubmitViewModel(Session, false));
                    });
                }
			});
		}

		void BtnFixSamplingGroup_Clicked(object sender, EventArgs e)
		{
			// Dismiss and destroy popup
			if (PopupItemHolding != null)
			{
				PopupItemHolding.Dismiss();
				PopupItemHolding = null;
			}

			// There is no error check here. FixSamplingGroup leaves the row unchanged when the
			// returned id is not positive, and the list is refetched either way.
			Task.Run(() =>
			{
				UserDialogs.Instance.ShowLoading("Fixing sampling group inspections.\n\nPlease wait!", MaskType.Black);
				FixSamplingGroup();
				UserDialogs.Instance.HideLoading();
				FetchProjectsAsync().GetAwaiter();
			});
		}

		void BtnSetSamplingTestLot_Clicked(object sender, EventArgs e)
		{
			// Dismiss and destroy popup
			if (PopupItemHolding != null)
			{
				PopupItemHolding.Dismiss();
				PopupItemHolding = null;
			}

			Task.Run(() =>
			{
				UserDialogs.Instance.ShowLoading("Set sampling test lot.\n\nPlease wait!", MaskType.Black);
				// A null or empty result means success. Errors show a plain alert with no Fix
				// option, unlike the sampling buttons that go through ConfirmErrorMessage.
				string errMsg = Model.SetTestLotSampleInspection(Session.DocDatabase, Session.ProjectItem);
                if (!string.IsNullOrEmpty(errMsg))
                {
                    UserDialogs.Instance.HideLoading();
					UserDialogs.Instance.Alert(errMsg, "Error!", "OK");
				}
                else
                {
                    UserDialogs.Instance.HideLoading();
                    FetchProjectsAsync().GetAwaiter();
                }
			});
		}

		void BtnResetToSampleLot_Clicked(object sender, EventArgs e)
		{
			// Dismiss and destroy popup
			if (PopupItemHolding != null)
			{
				PopupItemHolding.Dismiss();
				PopupItemHolding = null;
			}

			Task.Run(() =>
			{
				UserDialogs.Instance.ShowLoading("Reset to sample lot.\n\nPlease wait!", MaskType.Black);
				// Same pattern as Set Sampling Test Lot, using ResetToSampleLotInspection.
				string errMsg = Model.ResetToSampleLotInspection(Session.DocDatabase, Session.ProjectItem);
				if (!string.IsNullOrEmpty(errMsg))
                {
                    UserDialogs.Instance.HideLoading();
					UserDialogs.Instance.Alert(errMsg, "Error!", "OK");
				}
                else
                {
                    UserDialogs.Instance.HideLoading();
                    FetchProjectsAsync().GetAwaiter();
                }
			});
		}

		/// <summary>
		/// Main-menu handlers dismiss and drop PopupMain before acting, and the null check guards
		/// against a second dismissal.
		/// </summary>
		void BtnLogin_Clicked(object sender, EventArgs e)
		{
			if (PopupMain != null)
            {
				PopupMain.Dismiss();
				PopupMain = null;
			}

			RequestNavigation(new LoginViewModel(Session));
		}

        void BtnMaintenance_Clicked(object sender, EventArgs e)
        {
            if (PopupMain != null)
            {
                PopupMain.Dismiss();
                PopupMain = null;
            }

            RequestNavigation(new MaintenanceViewModel(Session));
        }

        void BtnReplication_Clicked(object sender, EventArgs e)
		{
			if (PopupMain != null)
			{
				PopupMain.Dismiss();
				PopupMain = null;
			}

			RequestNavigation(new ReplicationStatusViewModel(Session));
		}

        void BtnProject_Clicked(object sender, EventArgs e)
		{
			// Dismiss and destroy popup
			if (PopupMain != null)
			{
				PopupMain.Dismiss();
				PopupMain = null;
			}

            // Flipping the flag and refetching switches ProjectList between the two sets
            // Model.GetProjectItems returns. The next main menu then shows the opposite label.
            CompletedInspections = !CompletedInspections;
			FetchProjectsAsync().GetAwaiter();
		}

		/// <summary>
		/// Each sort button passes a field key to OnSortByChanged: groupBy, inspector, qqi_Id or
		/// dateScheduled.
		/// </summary>
		void BtnSortByGroupBy_Clicked(object sender, EventArgs e)
		{
			OnSortByChanged("groupBy");
		}

		void BtnSortByInspectors_Clicked(object sender, EventArgs e)
		{
			OnSortByChanged("inspector");
		}

		void BtnSortById_Clicked(object sender, EventArgs e)
		{
			OnSortByChanged("qqi_Id");
		}

		void BtnSortBySchedDate_Clicked(object sender, EventArgs e)
		{
			OnSortByChanged("dateScheduled");
		}

		void BtnMySignature_Clicked(object sender, EventArgs e)
		{
			// Dismiss and destroy popup
			if (PopupMain != null)
			{
				PopupMain.Dismiss();
				PopupMain = null;
			}

			// The signature view model gets the gateway document id (prefix plus username) and
			// true. Saved bytes reach UserCtx.SaveInspectorSignature through the Saving event.
			InspectionSignatureViewModel model = new InspectionSignatureViewModel(Session, Constants.GatewayDocPrefix + Session.UserCtx.Username, true);
			model.Saving += (object s, EventArgs<byte[]> args) =>
			{
				Session.UserCtx.SaveInspectorSignature(args.Value);
			};

			RequestNavigation(model);
		}

        void BtnCopyToDevice_Clicked(object sender, EventArgs e)
        {
            // Dismiss and destroy popup
            if (PopupMain != null)
            {
                PopupMain.Dismiss();
                PopupMain = null;
            }

            // Single-quoted JSON-style text sent to the task-runner queue, with inspectorId
            // inserted as a bare number.
            string msg = "{ 'action' : 'copyToDevice', 'inspectorId' : " + UserContext.Instance.InspectorId + " }";
            Helpers.SendMessageToQueue(Constants.TaskRunnerInspectionQueue, msg);
        }

        void BtnCleanupRequest_Clicked(object sender, EventArgs e)
        {
            // Dismiss and destroy popup
            if (PopupMain != null)
            {
                PopupMain.Dismiss();
                PopupMain = null;
            }

            // The alert appears even when no open documents were found and nothing was sent.
            SendOpenDocumennts();
            Device.BeginInvokeOnMainThread(() => {
                UserDialogs.Instance.AlertAsync("Cleanup request has been submitted.  Please refresh in 10 minutes to remove orphaned inspections.", "Information");
            });
        }


        void BtnQuit_Clicked(object sender, EventArgs e)
		{
			// Session is disposed before closing. If no ICloseApplication service is registered,
			// closer is null and the app stays open.
			Session.Dispose();

			Questionnaire.Core.Services.ICloseApplication closer = DependencyService.Get<Questionnaire.Core.Services.ICloseApplication>();
			closer?.Close();
		}

		/// <summary>
		/// The key is stored on Session before the refetch, so the rebuild happens after the
		/// change.
		/// </summary>
		void OnSortByChanged(string newSortBy)
		{
			Session.InspectionsSortBy = newSortBy;

            if (PopupMain != null)
            {
                PopupMain.Dismiss();
                PopupMain = null;
            }

			FetchProjectsAsync().GetAwaiter();
		}

		/// <summary>
		/// Runs synchronously on whatever thread calls it: a thread-pool thread for refresh, or
		/// FirstTimeLogin's caller. Bound flags are set directly, while MessageList changes go
		/// through the UI thread.
		/// </summary>
		void GetInspections()
		{
			try
			{
				EnableRefreshButton = false;
				ShowMessage = true;

				ReplicationError = false;
				ProgressVisible = true;
				ProgressValue = 5;
				Device.BeginInvokeOnMainThread(() => MessageList.Clear());
				AddMessage("Getting inspections!", Color.Black);

				// Asks the task runner to queue this inspector's inspections, then reads whatever
				// is already on the user's queue.
				InquireInspections();

				int messageCount = 0;
				bool done = false;
				// Reads up to Constants.MaxMessages per batch and stops after a short batch, so an
				// empty queue ends the loop after one read. For the progress bar, a first batch of
				// 4 gives 20 after the receive, then 40, 60, 80 and 100 as each message is
				// handled.
				while (!done)
				{
					// A new client is created for each batch from the V2 connection string and the
					// user's queue name.
					QueueClient queueClient = new QueueClient(Constants.AzureQueueConnectionStringV2, Session.UserCtx.QueueName);
					QueueMessage[] messages = queueClient.ReceiveMessages(Constants.MaxMessages);

					messageCount++;
					ProgressValue = (messageCount / ((double)messages.Length + 1)) * 100;

					foreach (QueueMessage message in messages)
					{
						ProcessMessage(queueClient, message);
						messageCount++;
						ProgressValue = (messageCount / ((double)messages.Length + 1)) * 100;
					}

					if (messages.Length < Constants.MaxMessages)
					{
						done = true;
					}
				}

				// The list rebuild is queued only after the queue has been drained.
				FetchProjectsAsync(true).GetAwaiter();
			}
			catch (Exception ex)
			{
				// Any failure stops draining; the error is logged in red and the message panel
				// stays visible.
				ReplicationError = true;
				AddMessage(ex.Message, Color.Red);
			}
			finally
			{
				ProgressVisible = false;
			}

			// The message panel hides only on a run with no ReplicationError. Duplicate adds and
			// failed messages set that flag and keep the panel open. The refresh button is
			// re-enabled in either case.
			if (!ReplicationError)
				ShowMessage = false;

			EnableRefreshButton = true;
		}

		/// <summary>
		/// The message text is Base64 of UTF-8 JSON. qqi_Id, inspector and qqii_Id default to 0 or
		/// an empty string when absent, and a present value of the wrong type throws into the
		/// catch.
		/// </summary>
		void ProcessMessage(QueueClient queueClient, QueueMessage message)
		{
			try
			{
				byte[] data = Convert.FromBase64String(message.MessageText);
				string decodedString = Encoding.UTF8.GetString(data);
				var jsonObj = JsonConvert.DeserializeObject<JObject>(decodedString);
				var qqi_Id = jsonObj["qqi_Id"] == null ? 0 : (long)jsonObj["qqi_Id"];
				var insp = jsonObj["inspector"] == null ? "" : (string)jsonObj["inspector"];
				var qqii_Id = jsonObj["qqii_Id"] == null ? 0 : (long)jsonObj["qqii_Id"];
				// An action with no matching case does nothing, and the message is still deleted
				// below.
				switch ((string)jsonObj["action"])
				{
					case "add":
						// A false return is logged as a duplicate and sets ReplicationError, which
						// keeps the message panel open after the refresh.
						bool ok = Helpers.CreateInspectionFromAzureStorage(Session.DocDatabase, qqi_Id, false);
						if (ok)
							AddMessage("Inspection " + qqi_Id.ToString() + " was created.", Color.Black);
						else
						{
							ReplicationError = true;
							AddMessage("Inspection " + qqi_Id.ToString() + " is duplicate.", Color.Black);
						}
						break;

					case "transferTo":
						// If creation returns false, the existing inspection is reset instead.
						bool retrieved = Helpers.CreateInspectionFromAzureStorage(Session.DocDatabase, qqi_Id, false);
						if (retrieved)
							AddMessage("Inspection " + qqi_Id.ToString() + " was created.", Color.Black);
						else
						{
							Helpers.ResetInspection(Session.DocDatabase, qqi_Id);
							AddMessage("Inspection " + qqi_Id.ToString() + " was restored.", Color.Black);
						}
						break;

					case "manager":
						// Creates or updates the inspection with the manager flag set to true. It
						// then replies managerReceived to the inspector's queue and records this
						// user as the receiving manager.
						Helpers.CreateInspectionFromAzureStorage(Session.DocDatabase, qqi_Id, true);
						ReplyFromManager(qqi_Id, insp);
						AddMessage("Inspection " + qqi_Id.ToString() + " was created or updated.", Color.Black);
						break;

					case "managerReceived":
						Helpers.SetManagerReceived(Session.DocDatabase, qqi_Id, "");
						AddMessage("Inspection " + qqi_Id.ToString() + " was picked up by manager.", Color.Black);
						break;

					case "officeReceived":
						Helpers.SetOfficeReceived(Session.DocDatabase, qqi_Id);
						AddMessage("Inspection " + qqi_Id.ToString() + " was received by office.", Color.Black);
						break;

					case "reviewed":
						Helpers.SetOfficeReviewed(Session.DocDatabase, qqi_Id);
						AddMessage("Inspection " + qqi_Id.ToString() + " was successfully processed.", Color.Black);
						break;

					case "delete":
						// delete keeps a copy in storage with the _Delete suffix before removing
						// the local document; remove skips the copy.
						Helpers.SaveJsonToAzureStorage(Session.DocDatabase, qqi_Id, false, "_Delete");
						Helpers.DeleteDocument(Session.DocDatabase, qqi_Id);
						AddMessage("Inspection " + qqi_Id.ToString() + " was deleted.", Color.Black);
						break;

					case "remove":
						Helpers.DeleteDocument(Session.DocDatabase, qqi_Id);
						AddMessage("Inspection " + qqi_Id.ToString() + " was deleted.", Color.Black);
						break;

					case "confirmDelete":
						Helpers.MarkInspectionToDelete(Session.DocDatabase, qqi_Id);
						AddMessage("Inspection " + qqi_Id.ToString() + " was set to confirm deletion.", Color.Black);
						break;

					case "reset":
						Helpers.ResetInspection(Session.DocDatabase, qqi_Id);
						AddMessage("Inspection " + qqi_Id.ToString() + " was set to not submitted.", Color.Black);
						break;

					case "transfer":
					case "transferFrom":
						// cellPhone is read only for the transfer actions; an absent key gives
						// null.
						var cellPhone = (string)jsonObj["cellPhone"];
						Helpers.MarkInspectionToTransfer(Session.DocDatabase, qqi_Id, insp, cellPhone);
						AddMessage("Inspection " + qqi_Id.ToString() + " was set to transfer.", Color.Black);
						break;

					case "cancel":
						Helpers.MarkInspectionToCancel(Session.DocDatabase, qqi_Id);
						AddMessage("Inspection " + qqi_Id.ToString() + " was set to cancel.", Color.Black);
						break;

					case "restore":
						Helpers.SetInspectionRestored(Session.DocDatabase, qqi_Id);
						AddMessage("Inspection " + qqi_Id.ToString() + " was restored.", Color.Black);
						break;

					case "update":
						UpdateCurrentInspection(qqi_Id, jsonObj);
						break;

					case "updateProperty":
						Helpers.UpdateProperty(Session.DocDatabase, qqi_Id, jsonObj);
						break;

					case "updateQuestionProperty":
						Helpers.UpdateQuestionProperty(Session.DocDatabase, qqi_Id, jsonObj);
						break;

					case "getAppVersion":
						GetAppVersion();
						break;

                    case "updateMasterData":
                        Helpers.UpdateMasterDataFromAzureStorage(Session.DocDatabase, Constants.DocMasterData);
                        // After master data is replaced, the manager flag is recomputed from it.
                        Session.UserCtx.SetIsManager(Helpers.IsUserManger(Session.DocDatabase, Constants.DocMasterData));
                        break;

                    case "updateInspectors":
                        Helpers.UpdateMasterDataFromAzureStorage(Session.DocDatabase, Constants.DocInspectors);
                        break;

                    case "cleanupDoc":
                        Helpers.CleanupDocuments(Session.DocDatabase);
                        break;

                    case "getOpenDoc":
                        SendOpenDocumennts();
                        break;

                    case "swapInspections":
                        UpdateSwapInspection(qqi_Id, jsonObj);
                        break;

                    case "missingfile":
						// fileid holds ids separated by "|", so "a|b" gives two ids. Without the
						// key, a single empty id is passed.
						string[] fileIDs = jsonObj.ContainsKey("fileid") ? ((string)jsonObj["fileid"]).Split("|") : new string[] { "" };
						Helpers.UploadMissingImages(Session.DocDatabase, qqi_Id, fileIDs);
						break;

                    case "missingsignature":
                        Helpers.UploadMissingSignature(Session.DocDatabase, qqi_Id);
                        break;

                    case "removeMyManager":
                        RemoveMyManager(jsonObj);
                        break;

                    case "setMyManager":
                        SetMyManager(jsonObj);
                        break;

                    case "updateQuestion":
                        // Passes the whole decoded JSON text, not the parsed object.
                        Helpers.AddNewQuestions(Session.DocDatabase, qqi_Id, decodedString);
                        break;

					case "alert":
						Alert(jsonObj["message"].ToString());
						break;

					case "fixDateSched":
						Helpers.FixDateScheduled(Session.DocDatabase);
						break;

					case "setUserInfo":
						// A missing isManager counts as false, and IsManager is re-raised so the
						// label updates.
						bool mgr = jsonObj["isManager"] != null && (bool)jsonObj["isManager"];
						Session.UserCtx.SetIsManager(mgr);
						RaisePropertyChanged("IsManager");
						break;
				}

				// The message is deleted after handling and also in the catch, so a message that
				// throws is removed rather than redelivered.
				queueClient.DeleteMessage(message.MessageId, message.PopReceipt);
			}
			catch (Exception ex)
			{
				ReplicationError = true;
				ShowMessage = true;
				AddMessage(ex.Message, Color.Red);
				queueClient.DeleteMessage(message.MessageId, message.PopReceipt);
			}
		}

		/// <summary>
		/// Shows the alert without waiting. The text gets a leading line break and a trailing
		/// period.
		/// </summary>
		public void Alert(string message)
		{
			Task.Run(() =>UserDialogs.Instance.AlertAsync("\n\r" + message + ".", "Alert!", "OK"));
		}

        /// <summary>
        /// Saves the manager only when email, queue name and phone are all non-empty; otherwise the
        /// message is ignored.
        /// </summary>
        public void SetMyManager(JObject data)
        {
            string email = data.ContainsKey("email") ? (string)data["email"] : "";
            string queueName = data.ContainsKey("queueName") ? (string)data["queueName"] : "";
            string phone = data.ContainsKey("phone") ? (string)data["phone"] : "";
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(queueName) || string.IsNullOrEmpty(phone))
                return;
            Session.UserCtx.SaveMyManager(email, queueName, phone);
        }

        /// <summary>
        /// Clears the stored manager when force is true, or when at least one of email, queue name
        /// or phone equals the stored value. For example, a matching email with the other two
        /// fields differing still clears it.
        /// </summary>
        void RemoveMyManager(JObject data)
        {
            string email = data.ContainsKey("email") ? (string)data["email"] : "";
            string queueName = data.ContainsKey("queueName") ? (string)data["queueName"] : "";
            string phone = data.ContainsKey("phone") ? (string)data["phone"] : "";
            bool force = data.ContainsKey("force") && (bool)data["force"];
            if (!force && email != Session.UserCtx.ManagerEmail && queueName != Session.UserCtx.ManagerQueue && phone != Session.UserCtx.ManagerPhone)
                return;
            Session.UserCtx.SaveMyManager("", "", "");
        }

        /// <summary>
        /// inspectorCategory and name from the message are passed as the second and third string
        /// arguments to Helpers.UpdateInspection, followed by dateScheduled.
        /// </summary>
        void UpdateCurrentInspection(long qqi_Id, JObject data)
		{
			string name = (string)data["inspectorCategory"];
			string group = (string)data["name"];
			string dateScheduled = (string)data["dateScheduled"];
			Helpers.UpdateInspection(Session.DocDatabase, qqi_Id, name, group, dateScheduled);
		}

        void UpdateSwapInspection(long qqi_Id, JObject data)
        {
            // swapQqi_Id and iKey are cast to long, so either being absent or non-numeric throws
            // into ProcessMessage's catch.
            long newQqi_Id = (long)data["swapQqi_Id"];
            long ikey = (long)data["iKey"];
            string insp_name = (string)data["InspName"];
            Helpers.UpdateSwapInspection(Session.DocDatabase, qqi_Id, newQqi_Id, ikey, insp_name);
        }

        /// <summary>
        /// Replies to the inspector's own queue, then marks the local copy as received by this
        /// user.
        /// </summary>
        void ReplyFromManager(long qqi_Id, string inspector)
		{
			string msg = "{ 'action' : 'managerReceived', 'qqi_Id' : " + qqi_Id.ToString() + " }";
			Helpers.SendMessageToQueue(Helpers.GetQueueName(inspector), msg);
			Helpers.SetManagerReceived(Session.DocDatabase, qqi_Id, Session.UserCtx.Username);
		}

		void GetAppVersion()
        {
            string qrName = Constants.TaskRunnerInspectionQueue;
            // Sends the device and version to the task runner in reply to a getAppVersion message.
            string msg = "{ 'action' : 'sendAppVersion', 'user' : '" + UserContext.Instance.Username + "', 'version' : '" + Xamarin.Forms.DependencyService.Get<IAppVersion>().GetDeviceAndVersion() + "' }";
            Helpers.SendMessageToQueue(qrName, msg);
        }

        void InquireInspections()
        {
            string qrName = Constants.TaskRunnerInspectionQueue;
            string msg = "{ 'action' : 'inquire inspections', 'inspectorId' : " + UserContext.Instance.InspectorId + " }";
            Helpers.SendMessageToQueue(qrName, msg);
        }

        /// <summary>
        /// Sends the open-document list from Helpers.GetOpenDocuments with this user's queue name.
        /// Nothing is sent when the list is empty.
        /// </summary>
        void SendOpenDocumennts()
		{
			string list = Helpers.GetOpenDocuments(Session.DocDatabase);
			if (!string.IsNullOrEmpty(list))
			{
                string qrName = Constants.TaskRunnerInspectionQueue;
                string msg = "{ 'action' : 'sendOpenDoc', 'queueName' : '" + UserContext.Instance.QueueName + "', 'list' : '" + list + "'}";
				Helpers.SendMessageToQueue(qrName, msg);
			}
		}

        void ReprocessInspection(long qqi_Id)
        {
            string qrName = Constants.TaskRunnerInspectionQueue;
            string msg = "{ 'action' : 'reprocessInspection', 'qqi_Id' : " + qqi_Id + "}";
            Helpers.SendMessageToQueue(qrName, msg);
        }

        /// <summary>
        /// Queues a correctionRequest carrying the queue name, inspection id and inspector id. The
        /// open-document check decides whether it is sent.
        /// </summary>
        void SendCorrectionRequest(long qqi_Id)
        {
            string list = Helpers.GetOpenDocuments(Session.DocDatabase);
            if (!string.IsNullOrEmpty(list))
            {
                string qrName = Constants.TaskRunnerInspectionQueue;
                string msg = "{ 'action' : 'correctionRequest', 'queueName' : '" + UserContext.Instance.QueueName + "', 'qqi_Id' : " + qqi_Id + ", 'inspectorId' : " + UserContext.Instance.InspectorId + "}";
                Helpers.SendMessageToQueue(qrName, msg);
            }
        }

        void SendAllDocumennts()
        {
            string list = Helpers.GetAllDocuments(Session.DocDatabase);
            if (!string.IsNullOrEmpty(list))
            {
                string qrName = Constants.TaskRunnerInspectionQueue;
                string msg = "{ 'action' : 'sendOpenDoc', 'queueName' : '" + UserContext.Instance.QueueName + "', 'list' : '" + list + "'}";
                Helpers.SendMessageToQueue(qrName, msg);
            }
        }

        /// <summary>
        /// With no stored username it navigates to login and stops. When the app reports
        /// IsSubmitted it runs a full queue refresh; otherwise only the local list is rebuilt.
        /// CanLoadProjectData is cleared on both paths.
        /// </summary>
        public void FirstTimeLogin(bool startup)
		{
			if (string.IsNullOrEmpty(Session.UserCtx.Username))
			{
				RequestNavigation(new LoginViewModel(Session));
				return;
			}

			bool resetSyncOn = false;
			if (SyncOn && !startup)
			{
				resetSyncOn = true;
			}

			if (((App)Xamarin.Forms.Application.Current).IsSubmitted)
				GetInspections();
			else
				FetchProjectsAsync().GetAwaiter();
			
			Session.CanLoadProjectData = false;
		}

		/// <summary>
		/// ProjectList is cleared and refilled on the UI thread because the list view is bound to
		/// it, and each row gets SetColor before it is added. The method returns once the work is
		/// posted, which is why callers only call GetAwaiter().
		/// </summary>
		async Task FetchProjectsAsync(bool verifyInspection = false)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ProjectList.Clear();
                    var query = Model.GetProjectItems(Session, CompletedInspections);
                    foreach (var item in query)
                    {
                        item.SetColor();
                        ProjectList.Add(item);
                    }
                });

			}
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync("Failed to fetch inspection: " + ex.Message, "Error");
            }
        }

		/// <summary>
		/// Emails the row's support address only when the row has no pending ActionToConfirm. The
		/// body holds the message, the user and the manager email, and the subject holds the id and
		/// project name.
		/// </summary>
		void NotifyIT(ProjectListCellModel item, string msg)
		{
			if (string.IsNullOrEmpty(item.ActionToConfirm))
			{
				StringBuilder str = new StringBuilder();
				str.AppendLine(msg);
				str.AppendLine("");
				str.Append("User: ");
				str.AppendLine(UserContext.Instance.Username);
				str.Append("Manager: ");
				str.AppendLine(UserContext.Instance.ManagerEmail);
				List<LinkedResource> resources = new List<LinkedResource>();
				Helpers.SendEmail(item.SupportEmail, string.Format("Inspection Not Processed:  {0} - {1}", item.Qqi_Id, item.ProjectName), str.ToString(), resources);
			}
		}

		/// <summary>
		/// The font-size and row-height notifications make bindings reread the Session settings
		/// before the queue refresh runs.
		/// </summary>
		async Task RefreshProjectsV2Async(bool replication = true)
		{
			await Task.Run(() => {
                RaisePropertyChanged("TextFontSize");
                RaisePropertyChanged("RowHeight");
                GetInspections();
			});
		}

        /// <summary>
        /// Checks run in order on the UI thread: openable row, app version, submitted read-only
        /// inspection, location permission, start time, then alerts. An unopenable row, a required
        /// upgrade or a missing permission returns early. A complete, monitor-received inspection
        /// only warns and still opens.
        /// </summary>
        void StartProject(ProjectListCellModel item)
        {
			Session.ProjectItem = item;
			Device.BeginInvokeOnMainThread(async () => {

                if (!item.CanOpen)
                {
					UserDialogs.Instance.Alert(item.ErrorMessage, "Error!", "OK");
					NotifyIT(item, item.ErrorMessage);
					return;
                }

				// Example: with app version 2.5 and document version 2.6, a minimum of 2.6 blocks
				// the open, while a minimum of 2.4 shows an upgrade notice and continues.
				if (AppVersion < item.DocVersion)
				{
					if (item.MinAppVersion > AppVersion)
					{
						UserDialogs.Instance.Alert("The app must be upgraded for this inspection.", "Error!", "OK");
						return;
					}
					else
					{
						await UserDialogs.Instance.AlertAsync("New version of the app is available for upgrade.", "Information!", "OK");
					}
				}

				if (Session.ProjectItem.Complete && Session.ProjectItem.IsReceivedByMonitor)
                {
                    await UserDialogs.Instance.AlertAsync("Cannot make changes to the submitted inspection.", "Warning!", "OK");
                }
                else
                {
                    var currentStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                    if (currentStatus == PermissionStatus.Granted)
                    {
                        // Location is recorded only for incomplete inspections.
                        if (!item.Complete)
                            AddGeoLocation();
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync("You must turn on location service to use the app.", "Error!", "OK");
                        return;
                    }

					// DateTimeOffset.MinValue marks an inspection that was never started, so the
					// start time is written only then.
					if (Session.ProjectItem.InspectionStarted.Equals(DateTimeOffset.MinValue))
					{
						Model.UpdateInspectionStared(Session.DocDatabase, Session.ProjectItem.ProjectDocId);
					}

					if (Session.ProjectItem.Alerts.Count > 0)
					{
						foreach (string alert in Session.ProjectItem.Alerts)
						{
							await UserDialogs.Instance.AlertAsync(alert, "Alert!", "OK");
						}
					}
                }

				// The section list starts at 0 for the current inspection and is pushed with the
				// "Grid" argument.
				var query = new SectionListQuery<SectionCellModel>(Session, Session.ProjectItem.Qqi_Id, 0);
				RequestNavigation(new SectionListViewModel(Session, query), "Grid");
			});
		}

		/// <summary>
		/// The entry is added and the list scrolled on the UI thread, so callers on any thread may
		/// log. uid numbers the entry; for example, the third entry gives "3 - text".
		/// </summary>
		void AddMessage(string msg, Color textColor)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				string uid = string.Format("{0} - {1}", MessageList.Count + 1, msg);
				MessageList.Add(new MessageModel { Message = msg, TextColor = textColor});
				CtrlMsgList.ScrollTo(uid, Xamarin.Forms.ScrollToPosition.End, false);
			});
		}

		/// <summary>
		/// Sets the current row and opens the submit view model with true on the UI thread.
		/// </summary>
		void CancelProject(ProjectListCellModel item)
		{
			Session.ProjectItem = item;
			Device.BeginInvokeOnMainThread(() => {
				RequestNavigation(new SubmitViewModel(Session, true));
			});
		}

		/// <summary>
		/// Texts the manager only when a manager phone is stored.
		/// </summary>
		void NotifyManagerForCanceledInspection(ProjectListCellModel item)
		{
			Device.BeginInvokeOnMainThread(() => {
				string managerPhone = UserContext.Instance.ManagerPhone;
				if (!string.IsNullOrEmpty(managerPhone))
				{
					Helpers.SendSMSViaTwilio(new string[] { managerPhone }, "An inspection is canceled: " + item.ProjectName + ".  ID=" + item.Qqi_Id);
				}
			});
		}

		/// <summary>
		/// Runs on a thread-pool thread because it blocks on the confirm dialog. Rows with no
		/// ActionToConfirm only get their swipe reset.
		/// </summary>
		void ConfirmAction(ProjectListCellModel item)
		{
			Task.Run(() => {
				MainListView.ResetSwipe(true);
				if (string.IsNullOrEmpty(item.ActionToConfirm))
				{
					return;
				}

				var confirmConfig = new Acr.UserDialogs.ConfirmConfig
				{
					Message = "Do you really want to " + item.ActionToConfirm + "?",
					OkText = "Yes",
					CancelText = "No"
				};

				var confirm = UserDialogs.Instance.ConfirmAsync(confirmConfig).GetAwaiter().GetResult();
				if (confirm)
				{
					// On Yes, each action first saves the JSON to storage with a suffix. Transfer
					// and delete then remove the local document, while cancel marks it canceled
					// and texts the manager.
					switch (item.ActionToConfirm)
					{
						case "transfer":
							Helpers.SaveJsonToAzureStorage(Session.DocDatabase, item.Qqi_Id, false, "_Transfer");
							Helpers.DeleteDocument(Session.DocDatabase, item.Qqi_Id);
							break;

						case "cancel":
							Helpers.SaveJsonToAzureStorage(Session.DocDatabase, item.Qqi_Id, false, "_Cancel");
							Helpers.SetInspectionCanceled(Session.DocDatabase, item.Qqi_Id);
							NotifyManagerForCanceledInspection(item);
							break;

						case "delete":
							Helpers.SaveJsonToAzureStorage(Session.DocDatabase, item.Qqi_Id, false, "_Delete");
							Helpers.DeleteDocument(Session.DocDatabase, item.Qqi_Id);
							break;

						default:
							break;
					}
				}
				else
				{
					// On No, transfer clears the transfer mark, and delete and cancel clear the
					// cancel mark and queue restoreEnvoy to the task runner. Any No also sets the
					// row's Complete to false in memory.
					switch (item.ActionToConfirm)
					{
						case "transfer":
							Helpers.SetInspectionNotToTransfer(Session.DocDatabase, item.Qqi_Id);
							break;

						case "delete":
						case "cancel":
							Helpers.SetInspectionNotToCancel(Session.DocDatabase, item.Qqi_Id);
                            string msg = "{ 'action' : 'restoreEnvoy', 'qqi_Id' : " + item.Qqi_Id + " }";
							Helpers.SendMessageToQueue(Constants.TaskRunnerInspectionQueue, msg);
							break;

						default:
							break;
					}
					item.Complete = false;
				}

				// The list is refetched after either answer.
				FetchProjectsAsync().GetAwaiter();
			});
		}

		/// <summary>
		/// Retries by recursion while retry &lt;= maxRetry. With the default of 4 that is one first
		/// try plus five retries, so six reads at most. A null last-known location throws inside
		/// the try and counts as a failed attempt; after the last failure nothing is recorded.
		/// </summary>
		void AddGeoLocation(int retry = 0, int maxRetry = 4)
		{
			try
			{
				var task = Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync().GetAwaiter();
				Session.GeoLocationX = task.GetResult().Longitude;
				Session.GeoLocationY = task.GetResult().Latitude;
				Helpers.AddGeoLocation(Session.DocDatabase, Session.ProjectItem.ProjectDocId, Session.GeoLocationX, Session.GeoLocationY);
			}
			catch (Exception)
			{
				if (retry <= maxRetry)
				{
					retry++;
					AddGeoLocation(retry, maxRetry);
				}
			}
		}

		async Task<bool> IsInspectionReceived(long qqi_Id)
		{
			var result = true;

			try
			{
				var httpClient = new HttpClient();
				httpClient.Timeout = TimeSpan.FromMilliseconds(Constants.LoginTimeOutInMSec);
				var request = new HttpRequestMessage
				{
					Method = HttpMethod.Get,
					RequestUri = new Uri(Constants.InspectionPrefixUrl + "VerifyInspectionReceived?qqi_Id=" + qqi_Id.ToString())
				};

				using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
				{
					if (response.IsSuccessStatusCode)
					{
						string responseString = await response.Content.ReadAsStringAsync();

						result = bool.Parse(responseString);
					}
				}
			}
			catch
			{
			}

			return result;
		}

		/// <summary>
		/// Disposes Model only; the Quit button disposes Session.
		/// </summary>
		public void Dispose()
		{
			Model.Dispose();
		}
	}
}
