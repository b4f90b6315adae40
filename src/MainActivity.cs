/*
 * Hosts the Xamarin.Forms app on Android. OnCreate initialises the platform libraries, publishes
 * the activity through the static Instance, loads the shared App and starts a chain of runtime
 * permission requests. The chain asks for the camera, location and external storage groups one at
 * a time. OnRequestPermissionsResult moves _pendingPermissionRequest forward after each answer.
 * OnActivityResult completes the task that a picker placed in PickImageTaskCompletionSource,
 * giving back an opened image stream with its EXIF data, or null when the pick did not return
 * data.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using Plugin.CurrentActivity;
using Questionnaire;
using Questionnaire.Core.Interface;
using Syncfusion.XForms.Android.PopupLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace questionnaire.Droid
{
    [Activity(Label = "Onyx Mobile", Icon = "@mipmap/launcher_foreground", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// The request codes double as the steps of the permission chain: 0, 1 and 2, in that
        /// order, and the chain stops after REQUEST_EXTERNALSTORAGE.
        /// </summary>
        static readonly int REQUEST_CAMERA = 0;
        static readonly int REQUEST_LOCATION = 1;
        static readonly int REQUEST_EXTERNALSTORAGE = 2;
        /// <summary>
        /// Holds the permission group currently being asked for. It starts at the camera step and
        /// only ever moves forward.
        /// </summary>
        private int _pendingPermissionRequest = REQUEST_CAMERA;

        /// <summary>
        /// Assigned in OnCreate. Other code reaches the running activity through it, for example to
        /// start the image chooser and to store the pick task.
        /// </summary>
        internal static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The layout resources are assigned before base.OnCreate so that the Forms activity
            // can use them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState); // add for Xamarin.Essentials
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Acr.UserDialogs.UserDialogs.Init(this);
            SfPopupLayoutRenderer.Init();
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Instance = this;

            LoadApplication(new Questionnaire.App());
            // Asks for the first group only. The later groups are requested from
            // OnRequestPermissionsResult.
            RequestPermissions();
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Passes the results to Xamarin.Essentials so that its own permission requests can
            // complete as well.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Advances only when the answer matches the step in flight and a later step exists.
            // After code 0 the location group is asked for, after 1 storage, and after 2 the chain
            // ends. The step advances whether or not anything was granted.
            if (requestCode == _pendingPermissionRequest && requestCode < REQUEST_EXTERNALSTORAGE)
            {
                _pendingPermissionRequest = requestCode + 1;
                RequestPermissions();
            }
        }

        /// <summary>
        /// Request code sent with StartActivityForResult for the image chooser. OnActivityResult
        /// matches on it.
        /// </summary>
        public static readonly int PickImageId = 1000;
        /// <summary>
        /// Assigned by the picker. OnActivityResult completes it when the chooser returns.
        /// </summary>
        public TaskCompletionSource<PictureWithJpegInfo> PickImageTaskCompletionSource { set; get; }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);

            if (requestCode == PickImageId)
            {
                if ((resultCode == Result.Ok) && (intent != null))
                {
                    var uri = intent.Data;
                    // Starts as an empty JpegInfo so the result still carries an object when
                    // reading the EXIF data fails.
                    ExifLib.JpegInfo location = new ExifLib.JpegInfo();
                    try
                    {
                        // The EXIF read consumes and closes its own stream. For that reason a
                        // second stream is opened afterwards for the caller.
                        using (Stream exif = ContentResolver.OpenInputStream(uri))
                        {
                            location = ExifLib.ExifReader.ReadJpeg(exif);
                            exif.Close();
                        }
                    }
                    catch
                    {
                        // Any failure while opening or parsing leaves the default JpegInfo, with
                        // an empty original date.
                        location.DateTimeOriginal = "";
                    }

                    // A fresh stream that starts at the beginning of the image. Whoever awaits the
                    // task takes ownership of it.
                    Stream stream = ContentResolver.OpenInputStream(uri);
                    PictureWithJpegInfo info = new PictureWithJpegInfo { Stream = stream, JPegInfo = location };
                    PickImageTaskCompletionSource.SetResult(info);
                }
                else
                {
                    // A cancelled pick, or one without an intent, completes the task with null, so
                    // callers must check for null.
                    PickImageTaskCompletionSource.SetResult(null);
                }
            }
        }

        private void RequestPermissions()
        {

            // Each branch sends one permission group under its own request code. Only the branch
            // that matches _pendingPermissionRequest runs.
            if (_pendingPermissionRequest == REQUEST_CAMERA)
            ActivityCompat.RequestPermissions(this,
                        new string[]
                        {
                                Android.Manifest.Permission.Camera,
                                Android.Manifest.Permission.InstallLocationProvider,
                        },
                                REQUEST_CAMERA);

            if (_pendingPermissionRequest == REQUEST_LOCATION)
            ActivityCompat.RequestPermissions(this,
                        new String[]
                        {
                                Android.Manifest.Permission.AccessCoarseLocation,
                                Android.Manifest.Permission.AccessFineLocation,
                                Android.Manifest.Permission.AccessMediaLocation,
                                Android.Manifest.Permission.LocationHardware,
                        },
                        REQUEST_LOCATION);

            if (_pendingPermissionRequest == REQUEST_EXTERNALSTORAGE)
            ActivityCompat.RequestPermissions(this,
                        new String[]
                        {
                                Android.Manifest.Permission.ReadExternalStorage,
                                Android.Manifest.Permission.WriteExternalStorage,
                        },
                        REQUEST_EXTERNALSTORAGE);
        }
    }
}
