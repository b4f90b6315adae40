// Stand-in for Xamarin.Essentials device APIs (Geolocation, Connectivity, DeviceDisplay, FilePicker, Sms, SecureStorage): the phone's
// GPS fix comes from $ONYX_GPS ("lat,lon"; none set = no fix yet), networks from the host's own network interfaces
// ($ONYX_OFFLINE=1 = none), picked files from $ONYX_PICK_DIR, and the SMS composer prints what it would send. The device's
// keystore is a folder of the app's storage, apart from its databases: the console has no key to encrypt with.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Android.Content;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public static class Geolocation
    {
        public static async Task<Location> GetLastKnownLocationAsync()
        {
            if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
            {
                throw new PermissionException("LocationWhenInUse permission was not granted: Denied");
            }
            var fix = Environment.GetEnvironmentVariable("ONYX_GPS");
            if (string.IsNullOrWhiteSpace(fix))
            {
                return null;
            }
            var parts = fix.Split(',');
            return new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }

    public enum ConnectionProfile
    {
        Unknown,
        Bluetooth,
        Cellular,
        Ethernet,
        WiFi
    }

    public static class Connectivity
    {
        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                if (Environment.GetEnvironmentVariable("ONYX_OFFLINE") == "1")
                {
                    return new ConnectionProfile[0];
                }
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectionProfile.WiFi
                        : n.NetworkInterfaceType.ToString().Contains("Ethernet") ? ConnectionProfile.Ethernet : ConnectionProfile.Unknown)
                    .Distinct().ToList();
            }
        }
    }

    // The value is only fetched by the app, never read.
    public readonly struct DisplayInfo
    {
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo();
    }

    public class FilePickerFileType
    {
        public static readonly FilePickerFileType Pdf = new FilePickerFileType("application/pdf");

        public FilePickerFileType(params string[] mimeTypes)
        {
            MimeTypes = mimeTypes;
        }

        public IEnumerable<string> MimeTypes { get; }
    }

    public class PickOptions
    {
        public FilePickerFileType FileTypes { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }
    }

    public static class FilePicker
    {
        // The user picks the first file of a wanted type in $ONYX_PICK_DIR; null when there is none (cancelled).
        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            var file = PickDirectory.FirstMatch(options?.FileTypes?.MimeTypes ?? new[] { "*/*" });
            Console.WriteLine("File pick: " + (file == null ? "cancelled (no matching file in ONYX_PICK_DIR)" : Path.GetFileName(file)));
            return Task.FromResult(file == null ? null : new FileResult(file));
        }
    }

    public class SmsMessage
    {
        public SmsMessage(string body, IEnumerable<string> recipients)
        {
            Body = body;
            Recipients = recipients?.Where(r => !string.IsNullOrWhiteSpace(r)).ToList() ?? new List<string>();
        }

        public string Body { get; set; }

        public List<string> Recipients { get; set; }
    }

    public static class Sms
    {
        // Opens the phone's SMS composer with the message filled in; the user sends it from there.
        public static Task ComposeAsync(SmsMessage message)
        {
            Console.WriteLine("SMS composer: to " + string.Join(", ", message?.Recipients ?? new List<string>()) + ": " + message?.Body);
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        // Hands the URI to the phone's browser or the app that opens it.
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine("Open: " + uri);
            return Task.CompletedTask;
        }
    }

    public static class SecureStorage
    {
        static string PathOf(string key)
        {
            return Path.Combine(new Couchbase.Lite.DI.DefaultDirectoryResolver().DefaultDirectory(), "securestorage", key);
        }

        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(File.Exists(PathOf(key)) ? File.ReadAllText(PathOf(key)) : null);
        }

        public static Task SetAsync(string key, string value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(key)));
            File.WriteAllText(PathOf(key), value);
            return Task.CompletedTask;
        }
    }
}
