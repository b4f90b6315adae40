// Stand-in for Couchbase.Lite (Database, DatabaseConfiguration, ListenerToken): one JSON file per database on disk, blobs as files beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Couchbase.Lite.DI;
using Couchbase.Lite.Query;
using Newtonsoft.Json.Linq;

namespace Couchbase.Lite
{
    public sealed class DatabaseConfiguration
    {
        public string Directory { get; set; }
    }

    public sealed class ListenerToken
    {
        private Action _remove;

        internal ListenerToken(Action remove) => _remove = remove;

        internal void Remove() => System.Threading.Interlocked.Exchange(ref _remove, null)?.Invoke();
    }

    public sealed class Database : IDisposable
    {
        private Store _store;

        public Database(string name, DatabaseConfiguration configuration = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A database needs a name.", nameof(name));
            }
            Name = name;
            _store = Store.Open(FolderOf(name, configuration?.Directory));
        }

        public static Logging.Log Log { get; } = new Logging.Log();
        internal string Name { get; }
        internal Store Store => _store ?? throw new InvalidOperationException($"Database '{Name}' is closed.");

        public static bool Exists(string name, string directory) => File.Exists(Path.Combine(FolderOf(name, directory), Store.FileName));

        private static string FolderOf(string name, string directory)
        {
            if (string.IsNullOrEmpty(directory))
            {
                directory = Service.GetInstance<IDefaultDirectoryResolver>().DefaultDirectory();
            }
            return Path.Combine(directory, name + ".cblite2");
        }

        public Document GetDocument(string id)
        {
            var store = Store;
            return store.Read(() => id != null && store.Docs.TryGetValue(id, out var rec) ? new Document(id, rec.Body, store, false) : null);
        }

        public void Save(MutableDocument document)
        {
            var store = Store;
            var blobs = new List<Blob>();
            var body = (Dictionary<string, object>)Values.ToPlain(document._data, blobs);
            store.Update(() =>
            {
                blobs.ForEach(store.PutBlob);
                store.Put(document.Id, body, null, null);
                return true;
            });
            document._store = store;
        }

        public void Purge(string docId)
        {
            var store = Store;
            // Couchbase.Lite reports a missing document with a CouchbaseLiteException whose error
            // is NotFound. This stub throws InvalidOperationException instead, and a null id takes
            // the same path.
            store.Update(() => docId != null && store.Docs.Remove(docId) ? true : throw new InvalidOperationException($"Document '{docId}' not found."));
        }

        // Removes blob files that no document refers to any more.
        public void Compact()
        {
            var store = Store;
            store.Read(() =>
            {
                var used = store.Docs.Values.SelectMany(rec => Store.BlobDigests(rec.Body)).Select(store.BlobPath).ToHashSet();
                foreach (var file in System.IO.Directory.GetFiles(store.BlobFolder).Where(f => !used.Contains(f)))
                {
                    File.Delete(file);
                }
                return true;
            });
        }

        public IList<string> GetIndexes() => Store.Read(() => Store.Indexes.Keys.ToList());

        public void CreateIndex(string name, IIndex index) => Store.Update(() =>
        {
            Store.Indexes[name] = index.ToString();
            return false;
        });

        public void DeleteIndex(string name) => Store.Update(() =>
        {
            Store.Indexes.Remove(name);
            return false;
        });

        public void RemoveChangeListener(ListenerToken token) => token?.Remove();

        public void Close() => _store = null;

        public void Dispose() => Close();
    }

    internal sealed class DocRecord
    {
        public long Gen;
        public Dictionary<string, object> Body;
        public Dictionary<string, long> Synced = new Dictionary<string, long>();
    }

    // The data of one database folder, shared by every Database object opened on it in this process.
    // Every operation re-reads the file when another process (or a test) changed it.
    internal sealed class Store
    {
        internal const string FileName = "db.json";
        private static readonly Dictionary<string, Store> _open = new Dictionary<string, Store>();
        private DateTime _stamp;
        private long _length = -1;

        internal readonly object Lock = new object();
        internal readonly string FilePath;
        internal readonly string BlobFolder;
        internal Dictionary<string, DocRecord> Docs = new Dictionary<string, DocRecord>();
        internal Dictionary<string, string> Indexes = new Dictionary<string, string>();
        // Replication checkpoints: gateway key -> document id -> revision last seen there.
        internal Dictionary<string, Dictionary<string, string>> Remote = new Dictionary<string, Dictionary<string, string>>();

        internal event Action Changed;

        private Store(string folder)
        {
            FilePath = Path.Combine(folder, FileName);
            BlobFolder = Path.Combine(folder, "Attachments");
            Directory.CreateDirectory(BlobFolder);
            if (File.Exists(FilePath))
            {
                Refresh();
            }
            else
            {
                Write();
            }
        }

        internal static Store Open(string folder)
        {
            var full = Path.GetFullPath(folder);
            lock (_open)
            {
                if (!_open.TryGetValue(full, out var store) || !File.Exists(store.FilePath))
                {
                    store = new Store(full);
                    _open[full] = store;
                }
                return store;
            }
        }

        internal string BlobPath(string digest) => Path.Combine(BlobFolder, Blob.HexOf(digest) + ".blob");

        internal void PutBlob(Blob blob)
        {
            var path = BlobPath(blob.Digest);
            if (!File.Exists(path))
            {
                var content = blob.Content ?? throw new InvalidOperationException("Blob content is missing.");
                Values.WriteAtomic(path, content);
            }
        }

        // Stores a new revision of a document (caller holds Lock and writes the file afterwards).
        internal void Put(string id, Dictionary<string, object> body, long? gen, string syncedWith)
        {
            Docs.TryGetValue(id, out var old);
            var rec = new DocRecord { Gen = gen ?? (old?.Gen ?? 0) + 1, Body = body };
            if (old != null)
            {
                rec.Synced = new Dictionary<string, long>(old.Synced);
            }
            if (syncedWith != null)
            {
                rec.Synced[syncedWith] = rec.Gen;
            }
            Docs[id] = rec;
        }

        internal Dictionary<string, string> Checkpoint(string gateway)
        {
            if (!Remote.TryGetValue(gateway, out var map))
            {
                map = new Dictionary<string, string>();
                Remote[gateway] = map;
            }
            return map;
        }

        internal static IEnumerable<string> BlobDigests(object plain) => plain switch
        {
            Dictionary<string, object> d when Blob.IsMeta(d) => new[] { d.TryGetValue("digest", out var digest) ? digest as string : null },
            Dictionary<string, object> d => d.Values.SelectMany(BlobDigests),
            List<object> list => list.SelectMany(BlobDigests),
            _ => Enumerable.Empty<string>(),
        };

        // Runs a read under the lock on fresh data.
        internal T Read<T>(Func<T> read)
        {
            lock (Lock)
            {
                Refresh();
                return read();
            }
        }

        // Runs a change under the lock on fresh data and writes the file; when the change returns true the
        // documents changed and live queries are told.
        internal void Update(Func<bool> change)
        {
            bool changed;
            lock (Lock)
            {
                Refresh();
                changed = change();
                Write();
            }
            if (changed)
            {
                Changed?.Invoke();
            }
        }

        internal void Refresh()
        {
            var info = new FileInfo(FilePath);
            if (!info.Exists || (info.LastWriteTimeUtc == _stamp && info.Length == _length))
            {
                return;
            }
            var root = (JObject)Values.ParseJson(File.ReadAllText(FilePath, Encoding.UTF8));
            Indexes = root["indexes"]?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>();
            Remote = root["checkpoints"]?.ToObject<Dictionary<string, Dictionary<string, string>>>()
                ?? new Dictionary<string, Dictionary<string, string>>();
            Docs = new Dictionary<string, DocRecord>();
            if (root["docs"] is JObject docs)
            {
                foreach (var prop in docs.Properties())
                {
                    Docs[prop.Name] = new DocRecord
                    {
                        Gen = (long?)prop.Value["gen"] ?? 1,
                        Body = Values.FromToken(prop.Value["body"]) as Dictionary<string, object> ?? new Dictionary<string, object>(),
                        Synced = prop.Value["synced"]?.ToObject<Dictionary<string, long>>() ?? new Dictionary<string, long>(),
                    };
                }
            }
            _stamp = info.LastWriteTimeUtc;
            _length = info.Length;
        }

        internal void Write()
        {
            var docs = new Dictionary<string, object>();
            foreach (var kv in Docs)
            {
                docs[kv.Key] = new Dictionary<string, object> { { "gen", kv.Value.Gen }, { "synced", kv.Value.Synced }, { "body", kv.Value.Body } };
            }
            var root = new Dictionary<string, object>
            {
                { "indexes", Indexes },
                { "checkpoints", Remote },
                { "docs", docs },
            };
            Values.WriteAtomic(FilePath, Encoding.UTF8.GetBytes(Values.ToJson(root)));
            var info = new FileInfo(FilePath);
            _stamp = info.LastWriteTimeUtc;
            _length = info.Length;
        }
    }
}
