/*
 * Presents a list of strings to pick from, pairing each one with its zero-based position. A tap
 * raises Selected with that position and then navigates back. Cancel navigates back without
 * raising the event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Models;
using Xamarin.Forms;

namespace Questionnaire.Core.ViewModels
{
    public class SelectionViewModel : BaseViewModel, IDisposable
    {
        public event EventHandler<EventArgs<int>> Selected;

        public ObservableCollection<KeyValuePair<int, string>> ItemList { get; }  = new ObservableCollection<KeyValuePair<int, string>>();

        public ICommand ItemTappedCommand => new Command<KeyValuePair<int, string>>((KeyValuePair<int, string> param) => Selection(param));
        public string ProjectName { get; set; }
        public string Prompt { get; set; }

        public SelectionViewModel(List<string> list, string projectName, string prompt)
        {
            // For ["A", "B"] this gives (0, "A") and (1, "B"), so duplicate strings still have
            // different keys.
            var ix = 0;
            foreach (var item in list)
            {
                ItemList.Add(new KeyValuePair<int, string>(ix++, item));
            }
            ProjectName = projectName;
            Prompt = prompt;
        }

        private void Selection(KeyValuePair<int, string> item)
        {
            Selected?.Invoke(this, new EventArgs<int>(item.Key));
            RequestBack();
        }

        public void Cancel()
        {
            RequestBack();
        }

        public void Dispose()
        {
            GC.Collect();
        }
    }
}
