// Stand-in for Xamarin.Essentials (Platform, MainThread, Permissions): the activity hook-up, the main loop and
// runtime permissions, asked through AndroidX ActivityCompat and answered through Platform.OnRequestPermissionsResult.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using AndroidX.Core.App;
using Xamarin.Forms.Internals;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Imitates Essentials' Android hook-up. Init keeps the activity, and main-thread calls run at
    /// once on the host loop thread or are posted to it. A permission request stores a completion
    /// under a fresh request code, asks ActivityCompat, and waits until OnRequestPermissionsResult
    /// hands back results for that code; results for unknown codes are dropped.
    /// </summary>
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        /// <summary>
        /// The bundle is ignored and only the activity is kept, unlike Essentials, which also
        /// registers for the activity's lifecycle events.
        /// </summary>
        public static void Init(Activity activity, Android.OS.Bundle bundle)
        {
            CurrentActivity = activity;
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            Permissions.Complete(requestCode, grantResults);
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => HostLoop.IsOnLoopThread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                HostLoop.Post(action);
            }
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            if (IsMainThread)
            {
                return funcTask();
            }
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            HostLoop.Post(async () =>
            {
                try
                {
                    await funcTask();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }

    public static class Permissions
    {
        private static readonly Dictionary<int, TaskCompletionSource<Permission[]>> _requests = new Dictionary<int, TaskCompletionSource<Permission[]>>();
        private static int _nextCode = 0x4500;

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().CheckStatusAsync();
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().RequestAsync();
        }

        internal static void Complete(int requestCode, Permission[] results)
        {
            TaskCompletionSource<Permission[]> request;
            lock (_requests)
            {
                if (!_requests.Remove(requestCode, out request))
                {
                    return;
                }
            }
            request.TrySetResult(results);
        }

        public abstract class BasePermission
        {
            // The android.permission.* names this permission stands for.
            protected abstract string[] RequiredPermissions { get; }

            public Task<PermissionStatus> CheckStatusAsync()
            {
                var context = Android.App.Application.Context;
                var granted = RequiredPermissions.All(p => context.CheckSelfPermission(p) == Permission.Granted);
                return Task.FromResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            public async Task<PermissionStatus> RequestAsync()
            {
                if (await CheckStatusAsync() == PermissionStatus.Granted)
                {
                    return PermissionStatus.Granted;
                }
                var activity = Platform.CurrentActivity
                    ?? throw new InvalidOperationException("Call Xamarin.Essentials.Platform.Init(activity, bundle) first");
                var code = Interlocked.Increment(ref _nextCode);
                var request = new TaskCompletionSource<Permission[]>(TaskCreationOptions.RunContinuationsAsynchronously);
                lock (_requests)
                {
                    _requests[code] = request;
                }
                ActivityCompat.RequestPermissions(activity, RequiredPermissions, code);
                var results = await request.Task;
                return results.All(r => r == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
        }

        public class Camera : BasePermission
        {
            protected override string[] RequiredPermissions => new[] { Android.Manifest.Permission.Camera };
        }

        public class LocationWhenInUse : BasePermission
        {
            protected override string[] RequiredPermissions => new[] { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation };
        }
    }
}
