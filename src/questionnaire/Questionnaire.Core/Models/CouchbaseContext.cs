/*
 * Holds one process-wide Couchbase Lite session. The lazily built Instance opens a database stored
 * in a folder named after the current user, makes sure its indexes exist, and then loads the
 * user's sync gateways. StartReplication builds a one-pass replicator for either the whole
 * database or one document plus three sibling documents. It hooks a listener that turns status
 * changes into ReplicationMessage, ReplicationError, ReplicationStopped and ReplicationOffline
 * events, then starts the replicator. StopReplication and Dispose tear this down, waiting briefly
 * for Stopped before the database and HttpClient are disposed. The class also carries shared UI
 * state such as the selected project, section, sort key and font sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using Couchbase.Lite;
using Couchbase.Lite.DI;
using Couchbase.Lite.Query;

using Questionnaire.Core.Models;
using Questionnaire.Core.Util;
using Questionnaire.Core.Helper;

using System.Net.Http;
using System.Net.Http.Headers;

using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Xamarin.Forms;

using System.Diagnostics;

using Couchbase.Lite.Sync;
using Xamarin.Essentials;

namespace Questionnaire.Core.Models
{
    public sealed class CouchbaseContext : IDisposable
    {
        private static CouchbaseContext _instance = null;
        private static readonly object padlock = new object();

        /// <summary>
        /// Creates the context on first access under padlock, so concurrent first calls share one
        /// instance. The whole Initialize path, including opening the database, runs inside the
        /// lock.
        /// </summary>
        public static CouchbaseContext Instance
        {
            get
            {
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new CouchbaseContext();
                    }

                    return _instance;
                }
            }
        }

        public event EventHandler Ended;
        public event EventHandler<EventArgs<string>> ReplicationMessage;
        public event EventHandler<EventArgs<string>> ReplicationError;
        public event EventHandler<EventArgs<string>> ReplicationOffline;
        public event EventHandler ReplicationStopped;
        /// <summary>
        /// Shared user singleton. The Username, Password, IsAdmin, Gateways and GatewayIndex read
        /// from it drive the database path and the replication setup.
        /// </summary>
        public UserContext UserCtx = UserContext.Instance;
        
        public Database DocDatabase { get; set; }
        public HttpClient HttpClient { get; } = new HttpClient();
        public DateTime LastReplicationTime { get; set; }
        public bool IsReplicationCompleted { get; set; }
        public Replicator Replicator { get; set; }
        public ListenerToken AddChangeListenerToken { get; set; }
        public ListenerToken AddDocumentReplicationListenerToken { get; set; }
        public ProjectListCellModel ProjectItem { get; set; }
        public SectionCellModel SelectedSection { get; set; }
        public bool CanLoadProjectData { get; set; } = true;
        public double GeoLocationX { get; set; }
        public double GeoLocationY { get; set; }
        public string InspectionsSortBy { get; set; } = "groupBy";
        public double SectionFontSize { get; set; } = 15;
        public double QuestionFontSize { get; set; } = 15;
        public int SectionNumColumns { get; set; }
        public bool CustomColumns { get; set; }

        /// <summary>
        /// Android support is activated before Initialize touches any Couchbase Lite database API.
        /// </summary>
        public CouchbaseContext()
        {
            Couchbase.Lite.Support.Droid.Activate(Android.App.Application.Context);
            Initialize();
        }

        /// <summary>
        /// Order matters here. User info must be loaded before OpenDocDatabase reads Username, and
        /// gateways are read from the database only once it is open. With no username the database
        /// stays null and no gateways are loaded.
        /// </summary>
        public void Initialize()
        {
            UserCtx.GetUserInfo();
            OpenDocDatabase();

            if (DocDatabase != null)
            {
                UserCtx.GetGateways(DocDatabase);
            }
        }


        /// <summary>
        /// Each database lives in the platform default directory plus the user name, and that
        /// folder is created on demand, so different user names map to different database files.
        /// </summary>
        public void OpenDocDatabase()
        {
            // Without a user name there is nothing to open; DocDatabase keeps its previous value,
            // which is null on first use.
            if (string.IsNullOrEmpty(UserCtx.Username))
            {
                return;
            }

            var dbConfig = new Couchbase.Lite.DatabaseConfiguration();

            string defaultPath = Couchbase.Lite.DI.Service.GetInstance<IDefaultDirectoryResolver>().DefaultDirectory();
            string dir = System.IO.Path.Combine(defaultPath, UserCtx.Username);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            dbConfig.Directory = dir;

            // Both branches open the database with the same configuration; Couchbase Lite creates
            // the file when it does not exist yet.
            if (!Database.Exists(Constants.DocDatabaseName, dir))
            {
                DocDatabase = new Database(Constants.DocDatabaseName, dbConfig);
            }
            else
            {
                DocDatabase = new Database(Constants.DocDatabaseName, dbConfig);
            }

            // Indexes are checked on every open, so newly added ones also appear on databases that
            // already exist.
            CreateDatabaseIndexes(DocDatabase);
        }

        /// <summary>
        /// Brings the index set to a known state, using the index names present when the method
        /// starts. It ensures the single-property qqi_Id and type indexes, plus two composite
        /// indexes over type, status, a grouping property (groupBy or inspector) and dateScheduled.
        /// An index whose name already exists is left untouched, even if its definition differs.
        /// </summary>
        private void CreateDatabaseIndexes(Database db)
        {
            var indexes = db.GetIndexes();

            if (!indexes.Contains("qqi_Id"))
            {
                db.CreateIndex("qqi_Id", IndexBuilder.ValueIndex(
                            ValueIndexItem.Expression(Expression.Property("qqi_Id"))));
            }

            if (!indexes.Contains("type"))
            {
                db.CreateIndex("type", IndexBuilder.ValueIndex(
                            ValueIndexItem.Expression(Expression.Property("type"))));
            }

            // The typeandstatus index is dropped whenever it is found.
            if (indexes.Contains("typeandstatus"))
            {
                db.DeleteIndex("typeandstatus");
            }

            if (!indexes.Contains("groupBy"))
            {
                db.CreateIndex("groupBy", IndexBuilder.ValueIndex(ValueIndexItem.Expression(Expression.Property("type")),
                                                                ValueIndexItem.Expression(Expression.Property("status")),
                                                                ValueIndexItem.Expression(Expression.Property("groupBy")),
                                                                ValueIndexItem.Expression(Expression.Property("dateScheduled"))));
            }

            if (!indexes.Contains("inspector"))
            {
                db.CreateIndex("inspector", IndexBuilder.ValueIndex(ValueIndexItem.Expression(Expression.Property("type")),
                                                                   ValueIndexItem.Expression(Expression.Property("status")),
                                                                   ValueIndexItem.Expression(Expression.Property("inspector")),
                                                                   ValueIndexItem.Expression(Expression.Property("dateScheduled"))));
            }
        }

        /// <summary>
        /// Returns false when there is no replicator or it is Stopped or Offline, and true for the
        /// remaining levels (Connecting, Idle, Busy).
        /// </summary>
        public bool IsReplicationActive()
        {
            if (Replicator == null || Replicator.Status.Activity == ReplicatorActivityLevel.Stopped ||
                Replicator.Status.Activity == ReplicatorActivityLevel.Offline)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads Replicator.Status directly, so call it only after StartReplication has assigned a
        /// replicator.
        /// </summary>
        public bool IsReplicationIdle()
        {
            return Replicator.Status.Activity == ReplicatorActivityLevel.Idle;
        }

        /// <summary>
        /// Builds, without starting, a non-continuous replicator that authenticates with the user's
        /// basic credentials and is limited to the user's own channel and the questionnaire
        /// channel. For the whole database, admins get pull-only and everyone else push-and-pull; a
        /// non-empty docId always gets push-and-pull.
        /// </summary>
        private Replicator GetReplicatorInstnace(string docId = "", bool useBackupGateway = false)
        {
            Replicator gwReplicator = null;
            var replicatorType = UserCtx.IsAdmin ? ReplicatorType.Pull : ReplicatorType.PushAndPull;
        
            // new Uri(base, relative) replaces the base's last path segment unless the base ends
            // in a slash. A trailing slash on the gateway URL therefore decides whether the
            // database name is appended or substituted.
            var gw = useBackupGateway ? Constants.BackupSyncUrl : UserCtx.Gateways[UserCtx.GatewayIndex].SyncUrl;
            var url = new Uri(new Uri(gw), Constants.DocGatewayDatabaseName);

            if (string.IsNullOrEmpty(docId))
            {
                var config = new ReplicatorConfiguration(DocDatabase, new URLEndpoint(url))
                {
                    ReplicatorType = replicatorType,
                    Continuous = false,
                    Authenticator = new BasicAuthenticator(UserCtx.Username, UserCtx.Password)
                };

                config.Channels = new List<string>() { UserCtx.Username, "questionnaire" };

                // Documents whose dataRepository is AzureStorage stay local; all other documents
                // are pushed, and every document is pulled.
                config.PushFilter = (doc, flags) =>
                {
                    var dataRepository = doc.GetString("dataRepository");
                    if (dataRepository  == "AzureStorage")
                    { 
                        return false;
                    }
                    return true;
                };

                config.PullFilter = (doc, flags) =>
                {
                    return true;
                };

                gwReplicator = new Replicator(config);
            }
            else
            {
                var config = new ReplicatorConfiguration(DocDatabase, new URLEndpoint(url))
                {
                    ReplicatorType = ReplicatorType.PushAndPull
                };
                // The document travels with its attachment, monitor and error companions, each ID
                // formed by swapping DocPrefix for another prefix. For example, DocPrefix+42 also
                // syncs AttachmentDocPrefix+42, MonitorDocPrefix+42 and ErrorDocPrefix+42. A docId
                // without DocPrefix yields four identical IDs.
                var docIDs = new List<string>() { docId };
                docIDs.Add(docId.Replace(Constants.DocPrefix, Constants.AttachmentDocPrefix));
                docIDs.Add(docId.Replace(Constants.DocPrefix, Constants.MonitorDocPrefix));
                docIDs.Add(docId.Replace(Constants.DocPrefix, Constants.ErrorDocPrefix));

                config.DocumentIDs = docIDs;
                config.Continuous = false;
                config.Authenticator = new BasicAuthenticator(UserCtx.Username, UserCtx.Password);
                config.Channels = new List<string>() { UserCtx.Username, "questionnaire" };

                config.PushFilter = (doc, flags) =>
                {
                    var dataRepository = doc.GetString("dataRepository");
                    if (dataRepository == "AzureStorage")
                    {
                        return false;
                    }
                    return true;
                };

                config.PullFilter = (doc, flags) =>
                {
                    return true;
                };

                gwReplicator = new Replicator(config);
            }

            return gwReplicator;
        }

        /// <summary>
        /// Each call replaces Replicator with a fresh instance; the call does nothing when no
        /// database is open.
        /// </summary>
        public void StartReplication(string docId = "", bool useBackupGateway = false)
        {
            if (DocDatabase == null)
            {
                return;
            }

            Replicator = GetReplicatorInstnace(docId, useBackupGateway);
            Replicator.RemoveChangeListener(AddChangeListenerToken);
            // Every status change raises ReplicationMessage first, then the more specific events.
            // One callback can raise several of them; for example, an error arriving together with
            // Stopped raises both ReplicationError and ReplicationStopped.
            AddChangeListenerToken = Replicator.AddChangeListener((sender, args) =>
            {
                var activeNetwork = Connectivity.ConnectionProfiles;

                var status = args.Status;
                var message = $"PushPull Replicator: {status.Progress.Completed}/{status.Progress.Total}, error {status.Error?.Message ?? "<none>"}, activity = {status.Activity}";

                ReplicationMessage?.Invoke(this, new EventArgs<string>(message));
                ((Couchbase.Lite.Logging.ILogger)Database.Log.Console).Log(Couchbase.Lite.Logging.LogLevel.None, Couchbase.Lite.Logging.LogDomain.None, "replication");

                if (args.Status.Error != null)
                {
                    IsReplicationCompleted = true;
                    ReplicationError?.Invoke(this, new EventArgs<string>(args.Status.Error.Message));
                }

                // Idle as well as Stopped marks the pass complete, so IsReplicationCompleted
                // becomes true on an error, Stopped, Idle or Offline.
                if (args.Status.Activity == ReplicatorActivityLevel.Stopped ||
                    args.Status.Activity == ReplicatorActivityLevel.Idle)
                {

                    IsReplicationCompleted = true;
                    ReplicationStopped?.Invoke(this, new System.EventArgs());
                }

                if (args.Status.Activity == ReplicatorActivityLevel.Offline)
                {
                    IsReplicationCompleted = true;
                    ReplicationOffline?.Invoke(this, new EventArgs<string>("Server is offline.  Please contact Admnistrator."));
                }
            });

            // The timestamp and the completion flag are set before Start, so the listener's later
            // updates are not overwritten by them.
            LastReplicationTime = DateTime.Now;
            IsReplicationCompleted = false;
            Replicator.Start();
        }

        /// <summary>
        /// Restarts only an existing replicator that is Stopped or Offline; it never creates the
        /// first one. The restart uses the defaults, meaning whole-database replication on the
        /// primary gateway, even if the previous pass was for one document or used the backup
        /// gateway.
        /// </summary>
        public void StartReplicationIfNeeded()
        {
            if (Replicator == null)
            {
                return;
            }

            if (Replicator.Status.Activity == ReplicatorActivityLevel.Busy)
            {
                return;
            }

            if (Replicator.Status.Activity == ReplicatorActivityLevel.Stopped ||
                Replicator.Status.Activity == ReplicatorActivityLevel.Offline)
            {
                StartReplication();
            }
        }

        public void StopReplication()
        {
            if (Replicator == null)
            {
                return;
            }

            // The loop then polls every 250 ms, up to 20 tries for admins (5 s) or 8 tries
            // otherwise (2 s), and blocks the caller meanwhile. The stopped message is raised
            // whether or not Stopped was reached.
            Replicator.Stop();

            int idx = 0;
            int maxCount = UserCtx.IsAdmin ? 20 : 8;

            while (idx < maxCount && Replicator.Status.Activity != ReplicatorActivityLevel.Stopped)
            {
                Thread.Sleep(250);
                idx++;
            }

            var message = $"PushPull Replicator: Replication Stopped";

            ReplicationMessage?.Invoke(this, new EventArgs<string>(message));
        }

        /// <summary>
        /// Returns true only when the document exists and its status string is exactly Received;
        /// the fetched document is disposed on return.
        /// </summary>
        public bool IsReceivedByMonitor(string docId)
        {
            using (Document doc = DocDatabase.GetDocument(docId))
            {
                if (doc == null)
                {
                    return false;
                }

                var status = doc.GetString("status");
                if (status == "Received")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// Clears Ended subscribers, waits for replication to stop and detaches the listener, then
        /// disposes the database and HttpClient. Close and the finalizer both run this same path.
        /// </summary>
        public void Dispose()
        {
            Ended = null;

            StopReplication();
 
            if (Replicator != null)
            {
                Replicator.RemoveChangeListener(AddChangeListenerToken);
                Replicator = null;
            }

            DocDatabase?.Dispose();

            HttpClient?.Dispose();
        }

        ~CouchbaseContext()
        {
            Dispose();
        }
    }
}
