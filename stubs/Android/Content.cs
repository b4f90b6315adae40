// Stand-in for Xamarin.Android's Android.Content (Context, Intent, ContentResolver), Android.Content.PM (PackageManager
// reading the app's AndroidManifest.xml, Permission, ConfigChanges), Android.Net.Uri and Android.OS (Bundle, Process).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;

namespace Android.Content
{
    public abstract class Context
    {
        private static readonly HashSet<string> _granted = new HashSet<string>();
        private readonly ContentResolver _contentResolver = new ContentResolver();

        public string PackageName => PackageManager.Manifest.Root.Attribute("package")?.Value;

        public PackageManager PackageManager => PackageManager.Instance;

        public ContentResolver ContentResolver => _contentResolver;

        /// <summary>
        /// Only permissions granted through ActivityCompat.RequestPermissions count; Android grants
        /// declared normal permissions at install, while this stub gives Denied until they are
        /// requested.
        /// </summary>
        public Permission CheckSelfPermission(string permission)
        {
            lock (_granted)
            {
                return _granted.Contains(permission) ? Permission.Granted : Permission.Denied;
            }
        }

        internal static void Grant(string permission)
        {
            lock (_granted)
            {
                _granted.Add(permission);
            }
        }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class Intent
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";

        private readonly List<string> _categories = new List<string>();

        public string Action { get; private set; }

        public string Type { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        public IList<string> Categories => _categories;

        internal Intent Target { get; private set; }

        internal string Title { get; private set; }

        /// <summary>
        /// Data is kept here, unlike Android, where setting the type clears any data set before.
        /// </summary>
        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>
        /// Type is kept here, unlike Android, where setting the data clears any type set before.
        /// </summary>
        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent AddCategory(string category)
        {
            _categories.Add(category);
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent { Action = ActionChooser, Target = target, Title = title };
        }
    }

    public class ContentResolver
    {
        /// <summary>
        /// Only file URIs open in this stub; Android also opens content URIs through their
        /// provider.
        /// </summary>
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (uri == null || uri.Scheme != "file")
            {
                throw new FileNotFoundException("No content provider: " + uri);
            }
            return File.OpenRead(uri.Path);
        }
    }

    // The folder the device's "user" picks files from ($ONYX_PICK_DIR): the first file, by name, of a wanted MIME type.
    internal static class PickDirectory
    {
        private static readonly Dictionary<string, string> _types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".png", "image/png" }, { ".gif", "image/gif" },
            { ".bmp", "image/bmp" }, { ".webp", "image/webp" }, { ".pdf", "application/pdf" }
        };

        public static string MimeType(string path)
        {
            return _types.TryGetValue(Path.GetExtension(path), out var type) ? type : "application/octet-stream";
        }

        public static string FirstMatch(IEnumerable<string> wanted)
        {
            var dir = Environment.GetEnvironmentVariable("ONYX_PICK_DIR");
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                return null;
            }
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault(f => wanted.Any(w => Matches(w, MimeType(f))));
        }

        private static bool Matches(string pattern, string type)
        {
            if (pattern == "*/*")
            {
                return true;
            }
            return pattern.EndsWith("/*")
                ? type.StartsWith(pattern.Substring(0, pattern.Length - 1), StringComparison.OrdinalIgnoreCase)
                : string.Equals(pattern, type, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048
    }

    public class PackageInfo
    {
        public string PackageName { get; internal set; }

        public string VersionName { get; internal set; }

        public int VersionCode { get; internal set; }
    }

    public class PackageManager
    {
        private static readonly XNamespace _android = "http://schemas.android.com/apk/res/android";
        private XDocument _manifest;

        internal static readonly PackageManager Instance = new PackageManager();

        // The installed app's AndroidManifest.xml: copied next to the app assembly by stubs/Android/AndroidResources.targets.
        internal XDocument Manifest
        {
            get
            {
                if (_manifest == null)
                {
                    var dirs = new[] { Path.GetDirectoryName(ActivityHost.AppAssembly?.Location ?? ""), AppContext.BaseDirectory };
                    var file = dirs.Where(d => !string.IsNullOrEmpty(d)).Select(d => Path.Combine(d, "AndroidManifest.xml")).FirstOrDefault(File.Exists);
                    if (file == null)
                    {
                        throw new FileNotFoundException("AndroidManifest.xml is not next to the app (import stubs/Android/AndroidResources.targets in the app project)");
                    }
                    _manifest = XDocument.Load(file);
                }
                return _manifest;
            }
        }

        internal bool IsDeclared(string permission)
        {
            return Manifest.Root.Elements("uses-permission").Any(e => (string)e.Attribute(_android + "name") == permission);
        }

        /// <summary>
        /// The flags are ignored and only the app's own package is found, unlike Android, which
        /// finds any installed package and fills in what the flags ask for.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var root = Manifest.Root;
            if ((string)root.Attribute("package") != packageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = (string)root.Attribute(_android + "versionName"),
                VersionCode = int.Parse((string)root.Attribute(_android + "versionCode") ?? "0")
            };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Net
{
    public sealed class Uri
    {
        private readonly System.Uri _uri;

        private Uri(System.Uri uri)
        {
            _uri = uri;
        }

        public string Scheme => _uri.Scheme;

        public string Path => _uri.IsFile ? _uri.LocalPath : _uri.AbsolutePath;

        internal static Uri FromPath(string path)
        {
            return new Uri(new System.Uri(System.IO.Path.GetFullPath(path)));
        }

        public override string ToString()
        {
            return _uri.AbsoluteUri;
        }
    }
}

namespace Android.OS
{
    /// <summary>
    /// Holds no values, unlike Android's Bundle, a key-value store.
    /// </summary>
    public class Bundle
    {
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        // Android ends the app's process at once: here the console phone ends with it.
        public static void KillProcess(int pid) => System.Diagnostics.Process.GetProcessById(pid).Kill();
    }
}
