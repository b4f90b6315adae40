/*
 * Shows predefined comments for one question, lets the user tick several and returns their text as
 * one string. Refresh sets the controls' enabled state from the project item, subscribes to the
 * model's comment event and starts the fetch. Its handler adds the delivered items to ItemList on
 * the main thread. SelectItems raises Selected with the joined text and then requests navigation
 * back, while Cancel only navigates back.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Questionnaire.Core.Models;
using Questionnaire.Core.Helper;
using Xamarin.Forms;

namespace Questionnaire.Core.ViewModels
{
    public class LookupCommentViewModel : BaseViewModel<LookupCommentModel<LookupCommentCellModel>, CouchbaseContext>, IDisposable
    {
        public ICommand CancelCommand => new Command(Cancel);
        public ICommand SelectItemsCommand => new Command(SelectItems);

        public BaseQuery<LookupCommentCellModel> Query { get; set; }
        public event EventHandler<EventArgs<string>> Selected;

        public bool IsControlEnabled
        {
            get { return _isControlEnabled; }
            set { _isControlEnabled = value; RaisePropertyChanged("IsControlEnabled"); }
        }

        private bool _isControlEnabled = true;
        public long Qq_Id { get; set; }

        public ObservableCollection<LookupCommentCellModel> ItemList { get; } = new ObservableCollection<LookupCommentCellModel>();

        public LookupCommentViewModel(CouchbaseContext session, BaseQuery<LookupCommentCellModel> query, long qq_Id) : base(session)
        {
            Query = query;
            Qq_Id = qq_Id;
        }


     
      

        public async Task Refresh()
        {
            CanLoadData = true;
            // This is false only when the project item is both complete and received by the
            // monitor.
            IsControlEnabled = !Model.UserSession.ProjectItem.Complete || !Model.UserSession.ProjectItem.IsReceivedByMonitor;
            Model.PredefinedCommentChanged += (sender, args) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The first delivery after Refresh loads the list and resets CanLoadData, so
                    // later events add nothing until Refresh sets the flag again.
                    if (!CanLoadData) return;
                    foreach (LookupCommentCellModel item in args.Items)
                    {
                        ItemList.Add(item);
                    }
                    CanLoadData = false;
                });
            };

            await Model.FetchPredefinedCommentAsync(Query, Qq_Id);
        }

        public void SelectItems()
        {
            StringBuilder selectedItemTitle = new StringBuilder();

            foreach (var item in ItemList)
            {
                if (item.Selected)
                {
                    // Comment texts are joined with " | " in list order, so "Late" and "Wet" give
                    // "Late | Wet". Unlike the failed-reason list, this uses the comment text
                    // rather than ids.
                    if (selectedItemTitle.Length > 0) selectedItemTitle.Append(" | ");
                    selectedItemTitle.Append(item.PredefinedComment);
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
            // With Selected cleared, a later SelectItems call reaches no subscriber.
            Selected = null;
            Model.Dispose();
            GC.Collect();
        }
    }
}
