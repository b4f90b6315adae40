/*
 * Supplies the app version for IAppVersion by reading the version name from the package manager
 * entry for this package. GetDeviceAndVersion appends a fixed suffix, so a version name of 1.2
 * yields "1.2 on Android".
 */
using Xamarin.Forms;
using Questionnaire.Core.Helper;
using Questionnaire.Droid.Helpers;

[assembly: Dependency(typeof(Version_Android))]
namespace Questionnaire.Droid.Helpers
{
    public class Version_Android : Core.Helper.IAppVersion
    {
        public string GetVersion()
        {
            Android.Content.Context context = Android.App.Application.Context;
            Android.Content.PM.PackageInfo info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            return info.VersionName;
        }

        public string GetDeviceAndVersion()
        {
            return GetVersion() + " on Android";
        }
    }
}
