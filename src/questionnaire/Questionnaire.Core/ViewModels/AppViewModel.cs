/*
 * Holds the username being typed and the shared Couchbase session for the app. LoginEnabled is
 * derived from Username and has no field of its own. Init and OpenDatabase both take the session
 * from the CouchbaseContext singleton, and CloseDatabase disposes it.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Questionnaire.Core.Util;
using Questionnaire.Core.Models;
using Questionnaire.Core.Helper;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPicker.XForms;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Questionnaire.Core.ViewModels;
using System.Runtime.ConstrainedExecution;
using System.Linq.Expressions;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Azure;
using Azure.Storage.Queues;
using Azure.Storage.Queues.Models;
using Azure.Storage.Blobs;
using Questionnaire.Core.Interface;

namespace Questionnaire.Core.ViewModels
{
    public sealed class AppViewModel : NotifyPropertyChanged
    {
        private string _username;

        /// <summary>
        /// True only when the username has at least one non-whitespace character, so "  " gives
        /// false and "a" gives true.
        /// </summary>
        public bool LoginEnabled
        {
            get
            {
                return !string.IsNullOrWhiteSpace(_username);
            }
        }

        public CouchbaseContext Session { get; set; }

        public string Username
        {
            get
            {
                return _username;
            }

            set
            {
                SetProperty(ref _username, value, nameof(Username));
                // LoginEnabled has no backing field to change, so bindings learn that it changed
                // only through this explicit notification after each Username change.
                RaisePropertyChanged(nameof(LoginEnabled));
            }
        }

        public void Init()
        {
            Session = CouchbaseContext.Instance;
        }

        /// <summary>
        /// Disposes the local database session
        /// </summary>
        public void CloseDatabase()
        {
            // Session is set by Init, OpenDatabase or the public setter, so one of these must run
            // first or Session is null here.
            Session.Dispose();
        }

        public void OpenDatabase()
        {
            // Does the same as Init, reading CouchbaseContext.Instance again after a
            // CloseDatabase.
            Session = CouchbaseContext.Instance;
        }
    }
}
