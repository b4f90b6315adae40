// Stand-in for Couchbase.Lite.Sync (Replicator, ReplicatorConfiguration, URLEndpoint, BasicAuthenticator): pushes and pulls against a Sync Gateway stand-in folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Couchbase.Lite.Sync
{
    public interface IEndpoint { }

    public sealed class URLEndpoint : IEndpoint
    {
        /// <summary>
        /// This stub accepts any URI. Couchbase Lite's URLEndpoint throws ArgumentException unless
        /// the scheme is ws or wss.
        /// </summary>
        public URLEndpoint(Uri url) => Url = url ?? throw new ArgumentNullException(nameof(url));

        public Uri Url { get; }
    }

    public abstract class Authenticator { }

    // The gateway stand-in does not check credentials.
    public sealed class BasicAuthenticator : Authenticator
    {
        public BasicAuthenticator(string username, string password) => (Username, Password) = (username, password);

        internal string Username { get; }
        internal string Password { get; }
    }

    public enum ReplicatorType { PushAndPull, Push, Pull }

    public enum ReplicatorActivityLevel { Stopped, Offline, Connecting, Idle, Busy }

    [Flags]
    public enum DocumentFlags { None = 0, Deleted = 1 }

    public readonly struct ReplicatorProgress
    {
        internal ReplicatorProgress(ulong completed, ulong total) => (Completed, Total) = (completed, total);

        public ulong Completed { get; }
        public ulong Total { get; }
    }

    public readonly struct ReplicatorStatus
    {
        internal ReplicatorStatus(ReplicatorActivityLevel activity, ReplicatorProgress progress, Exception error)
        {
            (Activity, Progress, Error) = (activity, progress, error);
        }

        public ReplicatorActivityLevel Activity { get; }
        public ReplicatorProgress Progress { get; }
        public Exception Error { get; }
    }

    public sealed class ReplicatorStatusChangedEventArgs : EventArgs
    {
        internal ReplicatorStatusChangedEventArgs(ReplicatorStatus status) => Status = status;

        public ReplicatorStatus Status { get; }
    }

    public sealed class ReplicatorConfiguration
    {
        public ReplicatorConfiguration(Database database, IEndpoint target)
        {
            Database = database ?? throw new ArgumentNullException(nameof(database));
            Target = target ?? throw new ArgumentNullException(nameof(target));
        }

        public Database Database { get; }
        public IEndpoint Target { get; }
        public ReplicatorType ReplicatorType { get; set; } = ReplicatorType.PushAndPull;
        public bool Continuous { get; set; }
        public Authenticator Authenticator { get; set; }
        public IList<string> Channels { get; set; }
        public IList<string> DocumentIDs { get; set; }
        public Func<Document, DocumentFlags, bool> PushFilter { get; set; }
        public Func<Document, DocumentFlags, bool> PullFilter { get; set; }
    }

    // The gateway database named by the URL is the folder $ONYX_GATEWAY_DIR/<host>_<port>/<path>/ (default
    // <temp>/onyx-gateway): one <escaped doc id>.json per document ({"_id","_rev", properties...}, "_deleted": true for
    // a deletion) and blob contents in _blobs/<hex sha1>.blob. A one-shot replication runs once in the background;
    // a continuous one polls the folder every second until Stop().
    public sealed class Replicator
    {
        private readonly ReplicatorConfiguration _config;
        private readonly object _gate = new object();
        private readonly List<EventHandler<ReplicatorStatusChangedEventArgs>> _listeners = new List<EventHandler<ReplicatorStatusChangedEventArgs>>();
        private Task _notifications = Task.CompletedTask;
        private ReplicatorStatus _status;
        private bool _running;
        private volatile bool _stop;
        private ulong _completed;
        private ulong _total;
        private string _folder;
        private string _key;

        public Replicator(ReplicatorConfiguration config)
        {
            // The configuration is kept by reference and reread on every pass, so changing its
            // properties later alters a replicator that is already running. Couchbase Lite works
            // from a read-only copy of the configuration instead.
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _status = new ReplicatorStatus(ReplicatorActivityLevel.Stopped, default(ReplicatorProgress), null);
        }

        public ReplicatorStatus Status
        {
            get
            {
                lock (_gate)
                {
                    return _status;
                }
            }
        }

        public ListenerToken AddChangeListener(EventHandler<ReplicatorStatusChangedEventArgs> handler)
        {
            lock (_gate)
            {
                _listeners.Add(handler);
            }
            return new ListenerToken(() =>
            {
                lock (_gate)
                {
                    _listeners.Remove(handler);
                }
            });
        }

        public void RemoveChangeListener(ListenerToken token)
        {
            token?.Remove();
        }

        public void Start()
        {
            lock (_gate)
            {
                if (_running)
                {
                    return;
                }
                _running = true;
                _stop = false;
                _completed = 0;
                _total = 0;
            }
            Work.Enter();
            SetStatus(ReplicatorActivityLevel.Connecting, null);
            new Thread(Run) { IsBackground = true, Name = "Replicator" }.Start();
        }

        public void Stop()
        {
            _stop = true;
            bool running;
            lock (_gate)
            {
                running = _running;
            }
            if (!running)
            {
                SetStatus(ReplicatorActivityLevel.Stopped, null);
            }
        }

        private void Run()
        {
            var busy = true;
            Exception error = null;
            try
            {
                while (!_stop)
                {
                    if (!busy)
                    {
                        Work.Enter();
                        busy = true;
                    }
                    try
                    {
                        error = null;
                        Pass();
                    }
                    catch (Exception e)
                    {
                        error = e;
                        SetStatus(ReplicatorActivityLevel.Offline, e);
                    }
                    if (!_config.Continuous)
                    {
                        break;
                    }
                    if (error == null)
                    {
                        SetStatus(ReplicatorActivityLevel.Idle, null);
                    }
                    Work.Exit();
                    busy = false;
                    for (var i = 0; i < 10 && !_stop; i++)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            finally
            {
                lock (_gate)
                {
                    _running = false;
                }
                SetStatus(ReplicatorActivityLevel.Stopped, error);
                if (busy)
                {
                    Work.Exit();
                }
            }
        }

        private void SetStatus(ReplicatorActivityLevel activity, Exception error)
        {
            EventHandler<ReplicatorStatusChangedEventArgs>[] handlers;
            ReplicatorStatus status;
            lock (_gate)
            {
                status = new ReplicatorStatus(activity, new ReplicatorProgress(_completed, _total), error);
                if (_status.Activity == activity && _status.Error == error && _status.Progress.Completed == _completed && _status.Progress.Total == _total)
                {
                    return;
                }
                _status = status;
                handlers = _listeners.ToArray();
                if (handlers.Length == 0)
                {
                    return;
                }
                Work.Enter();
                _notifications = _notifications.ContinueWith(_ =>
                {
                    foreach (var handler in handlers)
                    {
                        try
                        {
                            handler(this, new ReplicatorStatusChangedEventArgs(status));
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine("ERROR: replicator change listener: " + e);
                        }
                    }
                    Work.Exit();
                }, TaskScheduler.Default);
            }
        }

        private void Pass()
        {
            if (_folder == null)
            {
                var url = ((URLEndpoint)_config.Target).Url;
                var root = Environment.GetEnvironmentVariable("ONYX_GATEWAY_DIR");
                if (string.IsNullOrEmpty(root))
                {
                    root = Path.Combine(Path.GetTempPath(), "onyx-gateway");
                }
                var db = url.AbsolutePath.Trim('/').Replace('/', '_');
                var server = url.Host + "_" + (url.Port < 0 ? "default" : url.Port.ToString());
                _key = server + "/" + db;
                _folder = Path.Combine(root, server, db);
            }
            try
            {
                Directory.CreateDirectory(Path.Combine(_folder, "_blobs"));
            }
            catch (Exception e)
            {
                throw new IOException($"Sync Gateway {_key} is unreachable: {e.Message}", e);
            }
            var store = _config.Database.Store;
            if (_config.ReplicatorType != ReplicatorType.Push)
            {
                Transfer(FindPulls(store), remote => PullOne(store, remote));
            }
            if (_config.ReplicatorType != ReplicatorType.Pull)
            {
                Transfer(store.Read(() => store.Docs.Where(kv => Wanted(kv.Key) && IsUnsynced(kv.Value)).Select(kv => kv.Key).ToList()), id => PushOne(store, id));
            }
        }

        private void Transfer<T>(List<T> items, Action<T> move)
        {
            if (items.Count > 0 || !_config.Continuous)
            {
                Progress(items.Count, 0);
            }
            foreach (var item in items.TakeWhile(_ => !_stop))
            {
                move(item);
                Progress(0, 1);
            }
        }

        private void Progress(int more, int done)
        {
            lock (_gate)
            {
                _total += (ulong)more;
                _completed += (ulong)done;
            }
            SetStatus(ReplicatorActivityLevel.Busy, null);
        }

        private bool Wanted(string id) => _config.DocumentIDs == null || _config.DocumentIDs.Contains(id);
        private bool IsUnsynced(DocRecord rec) => !rec.Synced.TryGetValue(_key, out var gen) || gen != rec.Gen;
        private string DocFile(string id) => Path.Combine(_folder, Uri.EscapeDataString(id) + ".json");
        private string GatewayBlob(string digest) => Path.Combine(_folder, "_blobs", Blob.HexOf(digest) + ".blob");

        private List<RemoteDoc> FindPulls(Store store)
        {
            var seen = store.Read(() => new Dictionary<string, string>(store.Checkpoint(_key)));
            var result = new List<RemoteDoc>();
            foreach (var file in Directory.GetFiles(_folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                var id = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(file));
                if (!Wanted(id))
                {
                    continue;
                }
                var remote = RemoteDoc.Read(file, id);
                if (remote != null && !(seen.TryGetValue(id, out var rev) && rev == remote.Rev) && InChannels(remote.Body))
                {
                    result.Add(remote);
                }
            }
            return result;
        }

        // A document with a "channels" property is pulled only when it shares a channel with the configuration.
        private bool InChannels(Dictionary<string, object> body)
        {
            if (_config.Channels == null || _config.Channels.Count == 0 || !body.TryGetValue("channels", out var channels) || channels == null)
            {
                return true;
            }
            var names = channels is List<object> list ? list.OfType<string>() : new[] { channels as string };
            return names.Any(n => n != null && _config.Channels.Contains(n));
        }

        private void PullOne(Store store, RemoteDoc remote)
        {
            var flags = remote.Deleted ? DocumentFlags.Deleted : DocumentFlags.None;
            var accepted = _config.PullFilter == null || _config.PullFilter(new Document(remote.Id, remote.Body, null, false), flags);
            store.Update(() =>
            {
                var changed = false;
                store.Checkpoint(_key)[remote.Id] = remote.Rev;
                store.Docs.TryGetValue(remote.Id, out var local);
                var dirty = local != null && IsUnsynced(local);
                // While the local copy has unpushed changes, a gateway deletion is dropped here
                // and the local edit survives. Couchbase Lite's default conflict resolver lets the
                // deletion win.
                if (accepted && remote.Deleted)
                {
                    changed = local != null && !dirty && store.Docs.Remove(remote.Id);
                }
                else if (accepted && (local == null || !dirty || remote.Gen >= local.Gen))
                {
                    // The gateway revision wins unless the local one has a longer history (as CBL's default resolver).
                    foreach (var digest in Store.BlobDigests(remote.Body))
                    {
                        CopyFile(GatewayBlob(digest), store.BlobPath(digest));
                    }
                    store.Put(remote.Id, remote.Body, remote.Gen, _key);
                    changed = true;
                }
                return changed;
            });
        }

        private void PushOne(Store store, string id)
        {
            var (rec, known) = store.Read(() =>
            {
                store.Docs.TryGetValue(id, out var r);
                store.Checkpoint(_key).TryGetValue(id, out var k);
                return (r != null && IsUnsynced(r) ? r : null, k);
            });
            if (rec == null)
            {
                return;
            }
            string rev = null;
            // The push filter always gets DocumentFlags.None here. Couchbase Lite passes Deleted
            // for a deleted document.
            if (_config.PushFilter == null || _config.PushFilter(new Document(id, rec.Body, store, false), DocumentFlags.None))
            {
                var file = DocFile(id);
                var current = File.Exists(file) ? RemoteDoc.Read(file, id) : null;
                if (current != null && current.Rev != known)
                {
                    return; // changed on the gateway since the last sync: the next pull resolves the conflict
                }
                foreach (var digest in Store.BlobDigests(rec.Body))
                {
                    CopyFile(store.BlobPath(digest), GatewayBlob(digest));
                }
                var gen = Math.Max(rec.Gen, (current?.Gen ?? 0) + 1);
                rev = gen + "-" + Values.Sha1Hex(Values.ToJson(rec.Body)).Substring(0, 16);
                var json = new Dictionary<string, object> { { "_id", id }, { "_rev", rev } };
                foreach (var kv in rec.Body)
                {
                    json[kv.Key] = kv.Value;
                }
                Values.WriteAtomic(file, Encoding.UTF8.GetBytes(Values.ToJson(json)));
            }
            store.Update(() =>
            {
                if (rev != null)
                {
                    store.Checkpoint(_key)[id] = rev;
                }
                if (store.Docs.TryGetValue(id, out var now) && now.Gen == rec.Gen)
                {
                    now.Synced[_key] = now.Gen;
                }
                return false;
            });
        }

        private static void CopyFile(string from, string to)
        {
            if (!File.Exists(to) && File.Exists(from))
            {
                Values.WriteAtomic(to, File.ReadAllBytes(from));
            }
        }

        private sealed class RemoteDoc
        {
            public string Id;
            public string Rev;
            public long Gen;
            public bool Deleted;
            public Dictionary<string, object> Body;

            // Reads a gateway document; one without "_rev" gets a revision from its content.
            public static RemoteDoc Read(string file, string id)
            {
                string text;
                Dictionary<string, object> all;
                try
                {
                    text = File.ReadAllText(file, Encoding.UTF8);
                    all = Values.FromToken(Values.ParseJson(text)) as Dictionary<string, object>;
                }
                catch (Exception)
                {
                    return null;
                }
                if (all == null)
                {
                    return null;
                }
                all.TryGetValue("_rev", out var revValue);
                var rev = revValue as string ?? "1-" + Values.Sha1Hex(text).Substring(0, 16);
                all.TryGetValue("_deleted", out var deleted);
                all.Remove("_id");
                all.Remove("_rev");
                all.Remove("_deleted");
                var dash = rev.IndexOf('-');
                return new RemoteDoc
                {
                    Id = id,
                    Rev = rev,
                    Gen = dash > 0 && long.TryParse(rev.Substring(0, dash), out var gen) ? gen : 1,
                    Deleted = Values.ToBool(deleted),
                    Body = all,
                };
            }
        }
    }
}
