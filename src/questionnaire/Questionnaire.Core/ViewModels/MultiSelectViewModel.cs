/*
 * Backs a multi-select question screen. The constructor splits a pipe-joined answer string into
 * preselected ids. Refresh subscribes to the model's display-list event and asks the model to
 * fetch rows, and the handler marks matching rows selected and adds them to ItemList on the main
 * thread. Each switch change or edit of the other text calls SelectItem, which rebuilds the answer
 * from all selected rows and raises Selected with a pipe-joined id string and a semicolon-joined
 * readable string. Refresh must run before selections produce anything, since ItemList starts
 * empty.
 */
using Questionnaire.Core.Helper;
using Questionnaire.Core.Models;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System;
using Xamarin.Forms;
using Acr.UserDialogs;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Questionnaire.Core.ViewModels
{
    public class MultiSelectViewModel : BaseViewModel<MultiSelectModel<MultiSelectCellModel>, CouchbaseContext>, IDisposable
    {
        private bool _isControlEnabled = true;
        private string _otherOptionText;

        public ICommand CancelCommand
        {
            get { return new Command(Cancel); }
        }

        public ICommand SelectItemsCommand
        {
            get { return new Command((cell) => SelectItem((MultiSelectCellModel)cell)); }
        }

        public BaseQuery<MultiSelectCellModel> Query { get; set; }

        /// <summary>
        /// Raised by SelectItem after each rebuild of the answer; not raised when the other-row
        /// guard rejects a selection.
        /// </summary>
        public event EventHandler<EventArgs<MultiSelectArg>> Selected;

        /// <summary>
        /// Ids parsed once in the constructor and read only when rows first arrive, to preset their
        /// Selected flag; SelectItem does not update this list.
        /// </summary>
        public List<string> SelectedItems { get; set; }
        public ObservableCollection<MultiSelectCellModel> ItemList { get; } = new ObservableCollection<MultiSelectCellModel>();

        public string ProjectName
        {
            get
            {
                // With no project loaded the heading falls back to the fixed label instead of
                // throwing.
                if (Model.UserSession.ProjectItem == null)
                    return "Maintenance";

                return Model.UserSession.ProjectItem.ProjectName;
            }
        }

        public string QuestionText { get; set; }

        public bool IsControlEnabled
        {
            get => _isControlEnabled;
            set
            {
                _isControlEnabled = value;
                RaisePropertyChanged(() => IsControlEnabled);
            }
        }

        public long Qq_Id { get; set; }

        public string ArrayName { get; set; }

        public string OtherOptionText 
        { 
            get => _otherOptionText;
            set
            {
                SetProperty(ref _otherOptionText, value);
                // Acts on the first row of the list, enabling its switch only while the text is
                // non-empty, then reruns SelectItem so listeners get the new readable text;
                // nothing happens before rows are loaded.
                if (ItemList.Count > 0)
                {
                    ItemList[0].IsSwitchEnabled = !string.IsNullOrEmpty(value);
                    SelectItem(ItemList[0]);
                }
            }
        }

        public MultiSelectViewModel(CouchbaseContext session, BaseQuery<MultiSelectCellModel> query, long qq_Id, string arrayName, string questionText, string selectedItems, string otherOptionText = "") : base(session)
        {
            this.Query = query;
            this.Qq_Id = qq_Id;
            this.ArrayName = arrayName;
            this.QuestionText = questionText;
            // Assigns the backing field directly, so no change notification or SelectItem call
            // happens during construction.
            this._otherOptionText = otherOptionText;

            this.SelectedItems = new List<string>();

            if (!string.IsNullOrEmpty(selectedItems))
            {
                // For example "A|C" gives ["A", "C"]; a null or empty string leaves the list
                // empty.
                this.SelectedItems = new List<string>(selectedItems.Split("|"));
            }
        }

        public async Task Refresh()
        {
            // Gates the handler below so only the first list delivered after this call is loaded;
            // the handler clears it again.
            CanLoadData = true;
            // Controls are disabled only when the project is both complete and received by the
            // monitor. Unlike ProjectName, this needs ProjectItem to be non-null.
            IsControlEnabled = !Model.UserSession.ProjectItem.Complete || !Model.UserSession.ProjectItem.IsReceivedByMonitor;
            Model.DisplayListChanged += (sender, args) =>
            {
                // ItemList is bound to the UI, so rows are added on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (CanLoadData)
                    {
                        foreach (var item in args.Items)
                        {
                            // IsInitValue stays true while a row's initial Selected value is set
                            // and is cleared once the row is in the list.
                            item.IsInitValue = true;
                            if(SelectedItems.Contains(item.Id))
                            {
                                item.Selected = true;
                            }

                            item.SwitchChanged += (s, e) => SelectItem((MultiSelectCellModel)s);
                            // The other row gets the stored text and an enabled switch only when
                            // text already exists.
                            if (item.IsOther && !string.IsNullOrEmpty(OtherOptionText))
                            {
                                item.IsSwitchEnabled = true;
                                item.OtherOptionText = OtherOptionText;

                            }
                            ItemList.Add(item);
                            item.IsInitValue = false;
                        }

                        CanLoadData = false;
                    }
                });

            };

            // Results arrive through the DisplayListChanged handler above, not through this call's
            // return value.
            await Model.FetchDisplayListAsync(this.Query, this.Qq_Id, this.ArrayName);
        }

        public void SelectItem(MultiSelectCellModel cell)
        {
            var sb = new StringBuilder();
            var sbReadOnly = new StringBuilder();

            // Selecting the other row with no text shows an alert and returns without raising
            // Selected.
            if(cell.IsOther && cell.Selected && string.IsNullOrEmpty(OtherOptionText))
            {
                UserDialogs.Instance.Alert("You must enter other text before selecting other option.", "Error");
                return;
            }

            // Example: A ("Apple") selected, B not, C the other row selected with other text
            // "Pear" gives TextValue "A|C" and TextValueReadOnly "Apple; Pear".
            foreach (var item in this.ItemList)
            {
                if (item.Selected)
                {
                    // Separators go only between entries, so a single selection has none and no
                    // selection gives two empty strings.
                    if (sb.Length > 0)
                    {
                        sb.Append("|");
                        sbReadOnly.Append("; ");
                    }

                    sb.Append(item.Id);
                    if (item.IsOther)
                    {
                        sbReadOnly.Append(OtherOptionText);
                    }
                    else
                    {
                        sbReadOnly.Append(item.Text);
                    }
                }
            }

            var data = new MultiSelectArg() { TextValue = sb.ToString(), OtherOptionText = OtherOptionText, TextValueReadOnly = sbReadOnly.ToString() };
            this.Selected?.Invoke(this, data);
        }

        public void Cancel()
        {
            this.RequestBack();
        }


        public void Dispose()
        {
            Model.Dispose();
            GC.Collect();
        }
    }

    /// <summary>
    /// Payload of Selected: the stored id string, the readable text, and the current other text.
    /// </summary>
    public class MultiSelectArg
    {
        public string TextValue { get; set; }
        public string TextValueReadOnly { get; set; }
        public string OtherOptionText { get; set; }
    }
}
