// Stand-in for Plugin.Permissions (CrossPermissions, Permission, PermissionStatus) and Plugin.CurrentActivity
// (CrossCurrentActivity). Like Plugin.Permissions 6, it asks through Xamarin.Essentials' runtime permissions.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Plugin.Permissions.Abstractions;
using Essentials = Xamarin.Essentials;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// Only Camera and Location map to an Android permission here, and Unknown makes ToEssentials
    /// throw. Plugin.Permissions lists many more permissions.
    /// </summary>
    public enum Permission
    {
        Unknown,
        Camera,
        Location
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation : IPermissions
    {
        public async Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Convert(await ToEssentials(permission).CheckStatusAsync());
        }

        // Asks for each permission in turn; the host's user answers (see AndroidX.Core.App.ActivityCompat).
        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                results[permission] = Convert(await ToEssentials(permission).RequestAsync());
            }
            return results;
        }

        private static Essentials.Permissions.BasePermission ToEssentials(Permission permission)
        {
            switch (permission)
            {
                case Permission.Camera:
                    return new Essentials.Permissions.Camera();
                case Permission.Location:
                    return new Essentials.Permissions.LocationWhenInUse();
                default:
                    throw new System.ArgumentException("No Android permission for " + permission);
            }
        }

        private static PermissionStatus Convert(Essentials.PermissionStatus status)
        {
            return status == Essentials.PermissionStatus.Granted ? PermissionStatus.Granted
                : status == Essentials.PermissionStatus.Denied ? PermissionStatus.Denied : PermissionStatus.Unknown;
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    public class CurrentActivityImplementation : ICurrentActivity
    {
        public Activity Activity { get; set; }

        /// <summary>
        /// The bundle is ignored and only this activity is kept. Plugin.CurrentActivity's Init
        /// registers lifecycle callbacks, so Activity follows whichever activity is in front.
        /// </summary>
        public void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
        }
    }
}
