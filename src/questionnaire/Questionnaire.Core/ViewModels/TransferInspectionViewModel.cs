/*
 * Lets the user choose another inspector and hand the current inspection to them. Refresh loads
 * the inspector list into ItemList on a background thread. Tapping a row highlights it, stores it
 * in SelectedTransferInspection and enables transfer. TransferCommand saves the inspection's JSON
 * to storage, then queues a request naming the current and chosen inspectors and their queues, and
 * navigates back. The two Init overloads size the section font from the session and the list from
 * the current page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Questionnaire.Core.Util;
using Questionnaire.Core.Models;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.ObjectModel;
using Acr.UserDialogs;

namespace Questionnaire.Core.ViewModels
{
    public class TransferInspectionViewModel : BaseViewModel<TransferInspectionModel<TransferInspectionCellModel>, CouchbaseContext>, IDisposable
    {
        private double _sectionFontSize;
        private double _listHeight;
        public List<TransferInspectionCellModel> _itemList;
        /// <summary>
        /// Shared between SelectItem, which sets and highlights it, and
        /// SendTransferInspectionRequest, which reads the chosen inspector's id and queue from it.
        /// </summary>
        public TransferInspectionCellModel _selectedTransferInspection;
        /// <summary>
        /// Starts false, so transfer stays unavailable until a row is tapped.
        /// </summary>
        public bool _enabledTransfer;

        [Obsolete]
        public ICommand ItemTappedCommand
        {
            get { return new Command<TransferInspectionCellModel>((item) => SelectItem(item)); }
        }

        [Obsolete]
        public ICommand TransferCommand
        {
            get { return new Command(async() => await TransferInspection()); }
        }

        public string ProjectName { get { return Model.UserSession.ProjectItem.ProjectName; } }

        public double TextFontSize { get { return Model.UserSession.UserCtx.TextFontSize; } }

        public double RowHeight { get { return Model.UserSession.UserCtx.RowHeight; } }

        public double SectionFontSize
        {
            get { return _sectionFontSize; }
            set
            {
                SetProperty(ref _sectionFontSize, value);
                RaisePropertyChanged(() => SectionFontSize);
            }
        }

        public double ListHeight
        {
            get { return _listHeight; }
            set
            {
                SetProperty(ref _listHeight, value);
                RaisePropertyChanged(() => ListHeight);
            }
        }

        public List<TransferInspectionCellModel> ItemList
        {
            get { return _itemList; }
            set
            {
                SetProperty(ref _itemList, value);
                RaisePropertyChanged(() => ItemList);
            }
        }

        public TransferInspectionCellModel SelectedTransferInspection
        {
            get { return _selectedTransferInspection; }
            set { SetProperty(ref _selectedTransferInspection, value); }
        }

        public bool EnabledTransfer
        {
            get { return _enabledTransfer; }
            set
            {
                SetProperty(ref _enabledTransfer, value);
                RaisePropertyChanged(() => EnabledTransfer);
            }
        }

        public BaseQuery<TransferInspectionCellModel> Query { get; set; }
        private SfListView MainListView { get; set; }
        public TransferInspectionViewModel(CouchbaseContext session, BaseQuery<TransferInspectionCellModel> query) : base(session)
        {
            Query = query;
            // Starts as an empty list, so bindings and Dispose see a list rather than null before
            // Refresh completes.
            ItemList = new List<TransferInspectionCellModel>();
        }

        public void Init()
        {
            this.SectionFontSize = Model.UserSession.SectionFontSize;
        }

        public void Init(SfListView ctrl)
        {
            MainListView = ctrl;
            // List height is the page height minus a fixed 170; for example a page 800 high gives
            // 630. MainPage must be a Page.
            ListHeight = ((Page)Application.Current.MainPage).Height - 170;
        }

        public async Task Refresh()
        {
            // The query runs on a thread-pool thread so the UI stays responsive. The result
            // replaces ItemList wholesale, which raises change notification for the whole list.
            ItemList = await Task.Run(() =>
            {
                return Model.GetInspectorList(Query);
            });
        }

        private void SelectItem(TransferInspectionCellModel item)
        {
            // Restores the previous row's colours first, so at most one row is highlighted at a
            // time.
            if(SelectedTransferInspection != null)
            {
                SelectedTransferInspection.BackgroundColor = Color.White;
                SelectedTransferInspection.ForegroundColor = Color.Black;
            }

            this.SelectedTransferInspection = item;
            this.SelectedTransferInspection.BackgroundColor = Color.Blue;
            this.SelectedTransferInspection.ForegroundColor = Color.White;
            this.EnabledTransfer = true;
        }

        [Obsolete]
        private async Task TransferInspection()
        {
            UserDialogs.Instance.ShowLoading("Transferring ... Please wait!", MaskType.Black);
            // Saving runs on a background thread while the loading overlay is shown; the overlay
            // is hidden only in the main-thread callback below.
            await Task.Run(() =>
            {
                // Disables the transfer action for the rest of the operation; a new tap is needed
                // to enable it again.
                EnabledTransfer = false;
                // The save call returns before the request is queued, so the queued transfer
                // follows the upload.
                Helpers.SaveJsonToAzureStorage(Model.UserSession.DocDatabase, Model.UserSession.ProjectItem.Qqi_Id, Model.UserSession.ProjectItem.UseAttachmentDoc, "");
                // Queueing, hiding the overlay, navigation and the alert touch UI state, so they
                // are marshalled back to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.SendTransferInspectionRequest();
                    UserDialogs.Instance.HideLoading();
                    RequestBack();
                    UserDialogs.Instance.Alert("Transfer inspection has been submitted.  Please refresh in 10 minutes and verify the transfer.", "Information");
                });
            });
        }

        private void SendTransferInspectionRequest()
        {
            // Built by string concatenation with single-quoted keys: ids are inserted as bare
            // numbers and queue names in single quotes. SelectedTransferInspection must be
            // non-null, which holds only after SelectItem has run.
            var msg = "{ 'action' : 'transferInspectionToOther' " +
            ", 'qqi_Id' : " + Model.UserSession.ProjectItem.Qqi_Id +
            ", 'iKey' : " + Model.UserSession.ProjectItem.IKey +
            ", 'curInspectorId' : " + Model.UserSession.UserCtx.InspectorId +
            ", 'newInspectorId' : " + SelectedTransferInspection.InspectorId +
            ", 'prevQueueName' : '" + Model.UserSession.UserCtx.QueueName + "'" +
            ", 'newQueueName' : '" + SelectedTransferInspection.QueueName + "'" +
            " }";

            Helpers.SendMessageToQueue(Constants.TaskRunnerInspectionQueue, msg);
        }

        public void Dispose()
        {
            // Disposes each row, then drops the query, list control and list references before
            // disposing the model.
            if (ItemList != null)
            {
                foreach (var it in ItemList)
                {
                    it.Dispose();
                }
            }
            Query = null;
            MainListView = null;
            ItemList = null;
            Model.Dispose();
            GC.Collect();
        }
    }
}
