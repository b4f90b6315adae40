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
            System.Diagnostics.Process.GetCurrentProcess().Close();
        }

		public void Dispose()
		{
            
		}

        ~CloseApplication()
        {
        }
    }
}
