/*
 * Lets the user pick another inspection to swap with the current one and submits the swap as a
 * queue message. Refresh loads the list through Model with Query, takes out the entry whose Qqi_Id
 * matches Query.Qqi_Id as the source, and shows the rest. Tapping an item highlights it and
 * enables swapping. SwapCommand sends a message naming both inspections, navigates back and tells
 * the user to verify later. The message reads SourceInspectionCellModel, which only Refresh sets,
 * so Refresh must finish before a swap.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Acr.UserDialogs;
using Couchbase.Lite.Query;
using Couchbase.Lite.Support;
using Questionnaire.Core.Util;
using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Models;
using Syncfusion.ListView.XForms;
using System.Threading.Tasks;

namespace Questionnaire.Core.ViewModels
{
    public class SwapInspectionsViewModel : BaseViewModel<SwapInspectionsModel<SwapInspectionsCellModel>, CouchbaseContext>, IDisposable
    {
        #region Private Vars

        private double _sectionFontSize;
        private double _listHeight;
        public List<Models.SwapInspectionsCellModel> _itemList;
        public Models.SwapInspectionsCellModel _selectedSwapInspections;
        public bool _enabledSwap;

        #endregion

        #region Commands

        /// <summary>
        /// Receives the tapped row as the command parameter.
        /// </summary>
        public ICommand ItemTappedCommand => new Xamarin.Forms.Command<SwapInspectionsCellModel>( (SwapInspectionsCellModel item) =>
        {
            SelectItem(item);
        });

        public ICommand SwapCommand => new Xamarin.Forms.Command(async () =>
        {
            await SwapInspection();
        });

        #endregion

        #region Constructor

        /// <summary>
        /// Keeps the query for Refresh and starts with an empty list so bindings have something to
        /// show.
        /// </summary>
        public SwapInspectionsViewModel(CouchbaseContext session, BaseQuery<SwapInspectionsCellModel> query) : base(session)
        {
            Query = query;
            ItemList = new List<SwapInspectionsCellModel>();
        }
        #endregion


        #region Properties

        public string ProjectName => Model.UserSession.ProjectItem.ProjectName;

        public double TextFontSize => Model.UserSession.UserCtx.TextFontSize;

        public double RowHeight => Model.UserSession.UserCtx.RowHeight;

        public double SectionFontSize
        {
            get { return _sectionFontSize; }
            set
            {
                SetProperty(ref _sectionFontSize, value);
                RaisePropertyChanged("SectionFontSize");
            }
        }

        public double ListHeight
        {
            get { return _listHeight; }
            set
            {
                SetProperty(ref _listHeight, value);
                RaisePropertyChanged("ListHeight");
            }
        }

        public List<Models.SwapInspectionsCellModel> ItemList
        {
            get => _itemList;
            set
            {
                SetProperty(ref _itemList, value);
                RaisePropertyChanged("ItemList");
            }
        }

        /// <summary>
        /// The inspection being swapped from; set by Refresh and kept out of ItemList.
        /// </summary>
        public Models.SwapInspectionsCellModel SourceInspectionCellModel { get; set; }
        
        public Models.SwapInspectionsCellModel SelectedSwapInspections
        {
            get => _selectedSwapInspections;
            set
            {
                SetProperty(ref _selectedSwapInspections, value);
            }
        }

        public bool EnabledSwap
        {
            get => _enabledSwap;
            set
            {
                SetProperty(ref _enabledSwap, value);
                RaisePropertyChanged("EnabledSwap");
            }
        }

        /// <summary>
        /// Supplies both the list filter for Model and the Qqi_Id of the source inspection.
        /// </summary>
        public BaseQuery<SwapInspectionsCellModel> Query { get; set; }

        private SfListView MainListView { get; set; }

        #endregion

        #region Init

        public void Init()
        {
            SectionFontSize = Model.UserSession.SectionFontSize;
        }
        public void Init(SfListView ctrl)
        {
            MainListView = ctrl;
        }

        /// <summary>
        /// Loads and filters on a worker thread, and assigns ItemList only after the await so the
        /// bound list changes in one step.
        /// </summary>
        public async Task Refresh()
        {
            var list = await Task.Run(() => 
            {
                var items = Model.GetInspectionList(Query);
                SourceInspectionCellModel = items.Find(x => x.Qqi_Id == Query.Qqi_Id);
                // Removing the source leaves only the other inspections as swap targets.
                items.Remove(SourceInspectionCellModel);
                return items;
                });
            ItemList = list;

        }

        #endregion

        #region Command Methods

        /// <summary>
        /// Restores the previous row's white and black colours, then marks the new one blue with
        /// white text. EnabledSwap stays true from the first tap on.
        /// </summary>
        private void SelectItem(SwapInspectionsCellModel item)
        {
            if (SelectedSwapInspections != null)
            {
                SelectedSwapInspections.BackgroundColor = Color.White;
                SelectedSwapInspections.ForegroundColor = Color.Black;
            }

            SelectedSwapInspections = item;

            SelectedSwapInspections.BackgroundColor = Color.Blue;
            SelectedSwapInspections.ForegroundColor = Color.White;

            EnabledSwap = true;
        }

        /// <summary>
        /// Everything runs on the main thread: the request is queued first, then the page closes
        /// and the alert is shown.
        /// </summary>
        private async Task SwapInspection()
        {
            await Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SendSwapInspectionRequest(); 

                    RequestBack();
                    UserDialogs.Instance.Alert("Swap inspection has been submitted.  Please refresh in 10 minutes and verify the swap.", "Information");
                });
            });

        }

        private void SendSwapInspectionRequest()
        {
            // Built by joining strings in single-quote style. Names and the queue name pass
            // through JsonConvert.ToString with a single-quote delimiter, which escapes embedded
            // quotes, so a name Bay 'A' becomes 'Bay \'A\''. Ids and keys are inserted unquoted.
            string msg = "{ 'action' : 'swapInspections', 'queueName' : " + JsonConvert.ToString(UserContext.Instance.QueueName, '\'') + ", 'firstQqi_Id' : " + SourceInspectionCellModel.Qqi_Id + ", 'secondQqi_Id' : " + SelectedSwapInspections.Qqi_Id + ", 'firstIKey' : " + SourceInspectionCellModel.IKey + ", 'secondIKey' : " + SelectedSwapInspections.IKey + ", 'firstInspName' : " + JsonConvert.ToString(SourceInspectionCellModel.InspectionName, '\'') + ", 'secondInspName' : " + JsonConvert.ToString(SelectedSwapInspections.InspectionName, '\'') + "}";
            // Goes to the inspection task-runner queue named in Constants.
            Helpers.SendMessageToQueue(Constants.TaskRunnerInspectionQueue, msg);
        }

        #endregion

        #region Dispose Methods

        /// <summary>
        /// Disposes each listed item before dropping the references, then releases the model and
        /// asks the garbage collector to run.
        /// </summary>
        public void Dispose()
        {
            if(ItemList != null)
            { 
                foreach (SwapInspectionsCellModel item in ItemList)
                {
                    item.Dispose();
                }
            }
            Query = null;
            MainListView = null;
            ItemList = null;
            Model.Dispose();
            GC.Collect();
        }
        #endregion
    }
}
