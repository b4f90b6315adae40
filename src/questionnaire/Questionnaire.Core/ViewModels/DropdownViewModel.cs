/*
 * Shows a list of choices for one question and returns the one the user picks. Refresh decides
 * whether editing is allowed, subscribes to the model's DisplayListChanged event, and asks the
 * model to fetch items for Query, Qq_Id and ArrayName. Items arrive through that event and are
 * appended to ItemList. When the other option is on, the first item is marked as the other choice.
 * Tapping an item raises Selected and then navigates back; Cancel only navigates back.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Xamarin.Forms;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Models;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.ViewModels
{
    public class DropdownViewModel : BaseViewModel<DropdownModel<DropdownCellModel>, CouchbaseContext>, IDisposable
    {
        public ObservableCollection<DropdownCellModel> ItemList { get; } = new ObservableCollection<DropdownCellModel>();

        /// <summary>
        /// Each read of these properties builds a new Command instance rather than returning a
        /// cached one.
        /// </summary>
        public ICommand CancelCommand { get { return new Command(Cancel); } }
        public ICommand ItemTappedCommand { get { return new Command<DropdownCellModel>(item => Selection(item)); } }

        public event EventHandler<EventArgs<DropdownCellModel>> Selected;

        public BaseQuery<DropdownCellModel> Query { get; set; }
        public string ProjectName
        {
            get
            {
                // With no project item on the session, a fixed label is shown instead of a project
                // name.
                return (Model.UserSession.ProjectItem != null) ? Model.UserSession.ProjectItem.ProjectName : "Maintenance";
            }
        }

        bool _isControlEnabled = true;
        public bool IsControlEnabled
        {
            get { return _isControlEnabled; }
            set
            {
                _isControlEnabled = value;

                RaisePropertyChanged("IsControlEnabled");
            }
        }

        public long Qq_Id { get; set; }
        public string ArrayName { get; set; }
        bool _hasOtherOption;
        public bool HasOtherOption
        {
            get { return _hasOtherOption; }
            set
            {
                SetProperty(ref _hasOtherOption, value);
            }
        }
        string _otherOptionText;
        public string OtherOptionText
        {
            get { return _otherOptionText; }
            set
            {
                SetProperty(ref _otherOptionText, value);
            }
        }

        public DropdownViewModel(CouchbaseContext session, BaseQuery<DropdownCellModel> query, long qq_Id, string arrayName, bool hasOtherOption = false, string otherOptionText = "")
            : base(session)
        {
            Query = query;
            Qq_Id = qq_Id;
            ArrayName = arrayName;
            HasOtherOption = hasOtherOption;
            OtherOptionText = otherOptionText;
        }

        public async Task Refresh()
        {
            // Editing is blocked only when a project item exists and is both complete and received
            // by the monitor. For example, Complete true with IsReceivedByMonitor false still
            // leaves the control enabled.
            IsControlEnabled = (Model.UserSession.ProjectItem == null || ((!Model.UserSession.ProjectItem.Complete || !Model.UserSession.ProjectItem.IsReceivedByMonitor)));

            Model.DisplayListChanged += (sender, args) =>
            {
                // ItemList is an ObservableCollection bound to the view, so its changes are posted
                // to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var item in args.Items)
                    {
                        ItemList.Add(item);
                    }
                    // This runs after each batch is appended, so the flag always lands on the
                    // first item of the whole list, not of the latest batch.
                    if (HasOtherOption && ItemList.Count > 0)
                    {
                        ItemList[0].IsOther = true;
                    }
                });
            };
            
            // The handler is attached before this fetch so that items raised during it reach
            // ItemList.
            await Model.FetchDisplayListAsync(Query, Qq_Id, ArrayName);
        }

        private void Selection(DropdownCellModel item)
        {
            // Choosing the other option without entering text shows an alert and returns, so
            // neither Selected nor navigation happens.
            if(item.IsOther && string.IsNullOrEmpty(OtherOptionText))
            {
                UserDialogs.Instance.Alert("You must enter other text before selecting other option.", "Error");
                return;
            }
            if(item.IsOther)
            {
                // The typed text is copied onto the item so Selected subscribers receive it along
                // with the choice.
                item.OtherOptionText = OtherOptionText;
            }
            // Selected is raised before RequestBack, so listeners get the choice before the page
            // is left.
            Selected?.Invoke(this, new EventArgs<DropdownCellModel>(item));
            RequestBack();
        }

        public void Cancel()
        {
            RequestBack();
        }

        public void Dispose()
        {
            // Disposes the model and then forces a garbage collection.
            Model.Dispose();
            GC.Collect();
        }
    }
}
