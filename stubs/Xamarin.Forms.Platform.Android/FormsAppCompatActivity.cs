// Stand-in for Xamarin.Forms.Platform.Android (FormsAppCompatActivity, Forms.Init): the
// Android side of Xamarin.Forms. "Showing" a page means the console host prints Application.Current.MainPage.
using System;
using System.ComponentModel;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application _application;

        // Layout resource ids (Resource.Layout.*) for the tab bar and the toolbar of navigation pages.
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            if (Application.Current == null)
            {
                Application.Current = application;
            }
            application.SendStart();
        }
    }
}
