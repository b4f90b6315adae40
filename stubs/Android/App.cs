// Stand-in for Xamarin.Android's Android.App (Activity, Application, ActivityAttribute, Result) plus ActivityHost,
// the part of the phone that launches the MainLauncher activity and drives its lifecycle for the console host.
using System;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    public class Application : Context
    {
        private static Context _context;

        // The process-wide application context; it exists as soon as the app's process does.
        public static Context Context => _context ?? (_context = new Application());
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        // Android resolves the intent to another app; here the only app installed is the gallery/file chooser,
        // whose "user" takes the first matching file of $ONYX_PICK_DIR. The result comes back later, on the main loop.
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            var target = intent.Action == Intent.ActionChooser ? intent.Target : intent;
            if (target == null || (target.Action != Intent.ActionGetContent && target.Action != Intent.ActionPick))
            {
                throw new ActivityNotFoundException("No Activity found to handle " + (target?.Action ?? "null"));
            }
            var file = PickDirectory.FirstMatch(new[] { target.Type ?? "*/*" });
            Console.WriteLine("Gallery pick" + (intent.Title == null ? "" : " (" + intent.Title + ")") + ": " + (file == null ? "cancelled (no matching file in ONYX_PICK_DIR)" : System.IO.Path.GetFileName(file)));
            HostLoop.Post(() =>
            {
                if (file == null)
                {
                    OnActivityResult(requestCode, Result.Canceled, null);
                }
                else
                {
                    OnActivityResult(requestCode, Result.Ok, new Intent().SetData(Android.Net.Uri.FromPath(file)));
                }
            });
        }

        // The lifecycle calls Android makes; ActivityHost drives them.
        internal void Create(Bundle bundle) => OnCreate(bundle);

        internal void Start() => OnStart();

        internal void Resume() => OnResume();

    }

    public static class ActivityHost
    {
        public static Activity Current { get; private set; }

        public static Assembly AppAssembly { get; private set; }

        // Starts the app as the launcher does: finds the [Activity(MainLauncher = true)] class, creates it and runs
        // OnCreate(null), OnStart and OnResume. Call it on the host's loop thread (after HostLoop.Install()).
        public static Activity LaunchMainActivity(Assembly appAssembly)
        {
            AppAssembly = appAssembly;
            var type = appAssembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (type == null)
            {
                throw new InvalidOperationException("No [Activity(MainLauncher = true)] class in " + appAssembly.GetName().Name);
            }
            var activity = (Activity)Activator.CreateInstance(type);
            Current = activity;
            activity.Create(null);
            activity.Start();
            activity.Resume();
            return activity;
        }
    }
}
