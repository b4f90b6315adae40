/*
 * Shows and controls Couchbase replication for the current session. Init runs on a worker thread:
 * it subscribes to the session's replication events, sets the Start and Stop button states from
 * whether replication is active, and loads the gateways with the stored one selected. Session
 * messages are kept newest first, capped at 25. Start applies the selected gateway and starts
 * replication, Stop ends it, and each flips both enable flags. Dispose unsubscribes the handlers
 * before disposing the model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Models;
using Xamarin.Forms;

namespace Questionnaire.Core.ViewModels
{
    public sealed class ReplicationStatusViewModel : BaseViewModel<ReplicationStatusModel, CouchbaseContext>, IDisposable
    {
        private List<Gateway> _gateways;
        private Gateway _selectedGateway;
        private bool _enabledStartReplCmd;
        /// <summary>
        /// Stop starts enabled until Init's EnableButtons reads the real replication state.
        /// </summary>
        private bool _enabledStopReplCmd = true;

        public ICommand StartReplicationCommand => new Command(StartReplication);
        public ICommand StopReplicationCommand => new Command(StopReplication);

        public string Version
        {
            get
            {
                // Calls the platform IAppVersion service on every read. Header embeds Version, so
                // each read of Header calls the service too.
                var y = DependencyService.Get<IAppVersion>().GetVersion();
                return y;
            }
        }

        public string Header
        {
            get
            {
                var y = $"Replication Status - App Version {Version}";
                return y;
            }
        }

        public List<Gateway> Gateways
        {
            get
            {
                return _gateways;
            }

            set
            {
                SetProperty(ref _gateways, value, nameof(Gateways));
            }
        }

        public Gateway SelectedGateway
        {
            get
            {
                return _selectedGateway;
            }

            set
            {
                SetProperty(ref _selectedGateway, value, nameof(SelectedGateway));
            }
        }

        public bool EnabledStartReplCmd
        {
            get
            {
                return _enabledStartReplCmd;
            }
            set
            {
                // Unlike SetProperty, this setter raises a change notification even when the value
                // is unchanged.
                _enabledStartReplCmd = value;
                RaisePropertyChanged(nameof(EnabledStartReplCmd));
            }
        }

        public bool EnabledStopReplCmd
        {
            get
            {
                return _enabledStopReplCmd;
            }
            set
            {
                _enabledStopReplCmd = value;
                RaisePropertyChanged(nameof(EnabledStopReplCmd));
            }
        }

        public ObservableCollection<string> MessageList { get; } = new ObservableCollection<string>();

        public ReplicationStatusViewModel(CouchbaseContext session)
            : base(session)
        {
        }

        public void Init()
        {
            // The whole setup runs on a worker thread, so the property setters inside raise
            // PropertyChanged from that thread.
            Task.Run(() =>
            {
                Model.UserSession.ReplicationMessage += Session_ReplicationMessage;
                Model.UserSession.ReplicationStopped += Session_ReplicationStopped;

                EnableButtons();

                Model.UserSession.UserCtx.GetGateways(Model.UserSession.DocDatabase);

                Gateways = Model.UserSession.UserCtx.Gateways;

                var gatewayIndex = Model.UserSession.UserCtx.GatewayIndex;

                // GatewayIndex must be a valid position in Gateways; for example, 0 selects the
                // first gateway.
                SelectedGateway = Gateways[gatewayIndex];
            });
        }

        private void Session_ReplicationStopped(object sender, EventArgs e)
        {
            EnableButtons();
        }

        private void Session_ReplicationMessage(object sender, EventArgs<string> e)
        {
            // At 25 entries the oldest, which is last, is removed before the new one is inserted
            // at the front. 25 becomes 24 and then 25 again, so the list never grows past 25.
            if (MessageList.Count >= 25)
            {
                MessageList.RemoveAt(MessageList.Count - 1);
            }

            MessageList.Insert(0, e.Value);
        }

        private void EnableButtons()
        {
            if (Model.UserSession.IsReplicationActive())
            {
                EnabledStartReplCmd = false;
                EnabledStopReplCmd = true;
            }
            else
            {
                EnabledStartReplCmd = true;
                EnabledStopReplCmd = false;
            }
        }

        private void StartReplication()
        {
            // SelectedGateway must be set, which Init does; its Index becomes the current gateway
            // before replication starts.
            Model.UserSession.UserCtx.SetCurrentGateway(SelectedGateway.Index);
            Model.UserSession.StartReplication("", false);

            // The flags flip at once. If replication later stops, ReplicationStopped calls
            // EnableButtons, which resets them from the session's real state.
            EnabledStopReplCmd = true;
            EnabledStartReplCmd = false;
        }

        private void StopReplication()
        {
            Model.UserSession.StopReplication();
            EnabledStopReplCmd = false;
            EnabledStartReplCmd = true;
        }

        public void Dispose()
        {
            // The handlers are removed before the model is disposed, so the session stops calling
            // into this view model.
            Model.UserSession.ReplicationMessage -= Session_ReplicationMessage;
            Model.UserSession.ReplicationStopped -= Session_ReplicationStopped;
            Model.Dispose();

            //https://docs.microsoft.com/en-us/dotnet/framework/unmanaged-code/debugging-memory-issues
            //Debug ===> Ctrl + Alt + A  ===> GC.Collect()
            GC.Collect();
        }
    }
}
