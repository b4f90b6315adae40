/*
 * Signs a user in against a web sign-in endpoint and prepares the session on success. Login posts
 * the typed Username and Password as JSON. On a reply with a name, it stores the user info, opens
 * the document database, loads gateways and user info, and refreshes master data from Azure
 * Storage. If the context then has a username, it flags project data for loading and returns to
 * the previous page. Failures are reported through Message. Init shows the user already held by
 * the session.
 */
using System;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Questionnaire.Core.Util;
using Questionnaire.Core.Models;
using Questionnaire.Core.Helper;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPicker.XForms;
using Syncfusion.SfComboBox.XForms;
using System.Diagnostics;
using System.Threading;
using Syncfusion.Buttons.XForms;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Couchbase.Lite;
using Couchbase.Lite.Support;
using Plugin.Permissions.Abstractions;
using Acr.UserDialogs.Impl;
using Syncfusion.SfPopupLayout.XForms;
using System.Security.Principal;

namespace Questionnaire.Core.ViewModels
{
    public sealed class LoginViewModel : BaseViewModel<LoginModel, CouchbaseContext>, IDisposable
    {
        /// <summary>
        /// Filled by Init from the session's user context and kept separate from the Username being
        /// typed.
        /// </summary>
        private string _currentLoggedIn;
        private string _username;
        private string _password;
        private string _message;

        /// <summary>
        /// A new Command is built on every read of this property.
        /// </summary>
        public ICommand LoginCommand => new Command(async () => await Login());

        public string CurrentLoggedIn
        {
            get
            {
                return _currentLoggedIn;
            }
            set
            {
                SetProperty(ref _currentLoggedIn, value, nameof(CurrentLoggedIn));
            }
        }

        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                SetProperty(ref _username, value, nameof(Username));
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                SetProperty(ref _password, value, nameof(Password));
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                SetProperty(ref _message, value, nameof(Message));
            }
        }

        public LoginViewModel(CouchbaseContext session)
            : base(session)
        {
        }

        public void Init()
        {
            CurrentLoggedIn = Model.UserSession.UserCtx.Username;
        }

        public async Task Login()
        {
            // The loading overlay covers the page during the request and is hidden on both the
            // success and failure paths before Message is changed.
            UserDialogs.Instance.ShowLoading("Authenticating ... Please wait!", MaskType.Black);

            UserInfo userInfo = null;

            try
            {
                userInfo = await AuthenticateUser();

                UserDialogs.Instance.HideLoading();

                // AuthenticateUser returns an unfilled UserInfo on a non-success status, so a
                // rejected request reaches this check and shows the credentials message.
                if (userInfo.Name == null)
                {
                    Message = "Incorrect username or password!";
                    return;
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();

                // Network failures and the HttpClient timeout, which surfaces as a cancellation
                // exception, are shown to the user as the exception text.
                Message = ex.Message;
                return;
            }

            // The order matters: the user info is stored first, and the document database is
            // opened before GetGateways and the master-data update read DocDatabase.
            Model.UserSession.UserCtx.SetUserInfo(userInfo);
            Model.UserSession.OpenDocDatabase();
            Model.UserSession.UserCtx.GetGateways(Model.UserSession.DocDatabase);
            Model.UserSession.UserCtx.GetUserInfo();
            Helpers.UpdateMasterDataFromAzureStorage(Model.UserSession.DocDatabase, Constants.DocMasterData);

            // The project-data flag is set and the page is popped only when the context holds a
            // username afterwards; otherwise the page stays open with Message unchanged.
            if (!string.IsNullOrEmpty(Model.UserSession.UserCtx.Username))
            {
                Model.UserSession.CanLoadProjectData = true;
                RequestBack();
            }
        }

        public async Task<bool> DoesAzureQueueExit(String queueName)
        {
            return true;
        }

        public async Task<UserInfo> AuthenticateUser()
        {
            var userInfo = new UserInfo();
            var strResponse = string.Empty;

            // A new HttpClient is created for each attempt, with the timeout taken from
            // Constants.LoginTimeOutInMSec in milliseconds.
            var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromMilliseconds(Constants.LoginTimeOutInMSec);

            // Null fields are sent as empty strings. The endpoint receives the JSON keys "name"
            // and "Password".
            var json = JsonConvert.SerializeObject(new { name = Username ?? string.Empty, Password = Password ?? string.Empty });

            HttpRequestMessage request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(Constants.MobileSignInUrl),
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };

            // ConfigureAwait(false) lets the rest of this method run off the UI thread. Login
            // awaits without it, so it resumes on its own context before touching bound
            // properties.
            var response = await httpClient.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);

            if (response.IsSuccessStatusCode)
            {
                var jsonResponse = await response.Content.ReadAsStringAsync();

                strResponse = jsonResponse;

                // Only a success status replaces the empty UserInfo with the deserialized body.
                userInfo = JsonConvert.DeserializeObject<UserInfo>(strResponse);
            }

            return userInfo;
        }

        public void Dispose()
        {
            // Releases the model's resources. GC.Collect only forces a collection afterwards.
            Model.Dispose();

            //https://docs.microsoft.com/en-us/dotnet/framework/unmanaged-code/debugging-memory-issues
            //Debug ===> Ctrl + Alt + A  ===> GC.Collect()
            GC.Collect();
        }
    }
}
