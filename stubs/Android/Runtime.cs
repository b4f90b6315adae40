// Stand-in for Xamarin.Android's Android.Runtime (GeneratedEnum, ResourceIdManager), Android.Manifest.Permission and
// AndroidX.Core.App.ActivityCompat (runtime permission requests, which the host's user grants).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Xamarin.Forms.Internals;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        // Xamarin.Android copies library resource ids into the app's Resource class here. The app's only resources
        // are its own layouts, whose ids aapt already wrote into the generated Resource class, so there is nothing to copy.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessMediaLocation = "android.permission.ACCESS_MEDIA_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string InstallLocationProvider = "android.permission.INSTALL_LOCATION_PROVIDER";
            public const string LocationHardware = "android.permission.LOCATION_HARDWARE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        // The permission dialog: the host's user grants every permission the app declares in its AndroidManifest.xml
        // (Android denies undeclared ones without asking). The answer reaches the activity later, on the main loop.
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var results = new Permission[permissions.Length];
            var granted = new List<string>();
            var denied = new List<string>();
            for (int i = 0; i < permissions.Length; i++)
            {
                var name = permissions[i].Substring(permissions[i].LastIndexOf('.') + 1);
                if (activity.PackageManager.IsDeclared(permissions[i]))
                {
                    Context.Grant(permissions[i]);
                    results[i] = Permission.Granted;
                    granted.Add(name);
                }
                else
                {
                    results[i] = Permission.Denied;
                    denied.Add(name);
                }
            }
            if (granted.Count > 0)
            {
                Console.WriteLine("Permission request: " + string.Join(", ", granted) + " -> granted");
            }
            if (denied.Count > 0)
            {
                Console.WriteLine("Permission request: " + string.Join(", ", denied) + " -> denied (not in AndroidManifest.xml)");
            }
            var copy = permissions.ToArray();
            HostLoop.Post(() => activity.OnRequestPermissionsResult(requestCode, copy, results));
        }
    }
}
