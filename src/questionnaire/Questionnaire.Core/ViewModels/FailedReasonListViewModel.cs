/*
 * Lets the user pick failed reasons for one question from a predefined list and returns the choice
 * as a pipe-joined string of ids. The constructor splits the incoming selection. Refresh
 * subscribes to the model's change event and starts the fetch, and its handler marks earlier
 * choices while filling ItemList on the main thread. SelectItems raises Selected with the new
 * selection before asking to navigate back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Questionnaire.Core.Models;
using Questionnaire.Core.Helper;
using Xamarin.Forms;

namespace Questionnaire.Core.ViewModels
{
    public class FailedReasonListViewModel : BaseViewModel<FailedReasonListModel<FailedReasonListCellModel>, CouchbaseContext>, IDisposable
    {
        public ICommand CancelCommand => new Command(Cancel);
        public ICommand SelectItemsCommand => new Command(SelectItems);

        public BaseQuery<FailedReasonListCellModel> Query { get; set; }
        public event EventHandler<EventArgs<string>> Selected;

        public bool IsControlEnabled
        {
            get { return _isControlEnabled; }
            set { _isControlEnabled = value; RaisePropertyChanged("IsControlEnabled"); }
        }

        private bool _isControlEnabled = true;
        public long Qq_Id { get; set; }
        /// <summary>
        /// These ids are used only to preselect items, so "A|B" becomes ["A","B"] and items with Id
        /// "A" or "B" start out selected.
        /// </summary>
        private List<string> FailedReasons { get; set; }

        public ObservableCollection<FailedReasonListCellModel> ItemList { get; } = new ObservableCollection<FailedReasonListCellModel>();

        public FailedReasonListViewModel(CouchbaseContext session, BaseQuery<FailedReasonListCellModel> query, long qq_Id, string failedReasons) : base(session)
        {
            Query = query;
            Qq_Id = qq_Id;
            // Split keeps empty entries, so "A||B" yields three entries, and failedReasons must
            // not be null.
            FailedReasons = new List<string>(failedReasons.Split("|", StringSplitOptions.None));
        }
        
        public async Task Refresh()
        {
            CanLoadData = true;
            // The controls stay enabled unless the project item is both complete and received by
            // the monitor.
            IsControlEnabled = !Model.UserSession.ProjectItem.Complete || !Model.UserSession.ProjectItem.IsReceivedByMonitor;
            Model.PredefinedFailedReasonChanged += (sender, args) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // CanLoadData lets one batch through: the first event after Refresh fills the
                    // list and clears the flag, and later events are ignored until Refresh runs
                    // again.
                    if (!CanLoadData) return;
                    foreach (FailedReasonListCellModel item in args.Items)
                    {
                        if (FailedReasons.Contains(item.Id))
                            item.Selected = true;
                        
                        ItemList.Add(item);
                    }
                    CanLoadData = false;
                });
            };

            await Model.FetchPredefinedFailedReasonAsync(Query, Qq_Id);
        }

        public void SelectItems()
        {
            StringBuilder selectedItemTitle = new StringBuilder();

            foreach (var item in ItemList)
            {
                if (item.Selected)
                {
                    // Ids are joined with a bare "|", the same form the constructor splits, so the
                    // result can be fed back in. Selecting A and C gives "A|C", and selecting none
                    // gives an empty string.
                    if (selectedItemTitle.Length > 0) selectedItemTitle.Append("|");
                    selectedItemTitle.Append(item.Id);
                }
            }

            Selected?.Invoke(this, new EventArgs<string>(selectedItemTitle.ToString()));
            RequestBack();
        }

        public void Cancel()
        {
            RequestBack();
        }

        public void Dispose()
        {
            Query = null;
            Selected = null;
            Model.Dispose();
            GC.Collect();
        }
    }
}
