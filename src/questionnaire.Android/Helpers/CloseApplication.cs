/*
 * Registered as the Xamarin.Forms dependency for ICloseApplication. Close asks the current process
 * to close its main window, then kills the Android process by its own process id.
 */
using System;
using Questionnaire.Core.Services;
using Questionnaire.Droid.Helpers;
using Xamarin.Forms;
[assembly: Dependency(typeof(CloseApplication))]
namespace Questionnaire.Droid.Helpers
{
    public class CloseApplication : ICloseApplication, IDisposable
    {
        public CloseApplication()
        {
        }

        public void Close()
        {
            System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
            global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
        }

		public void Dispose()
		{
            
		}

        ~CloseApplication()
        {
        }
    }
}
