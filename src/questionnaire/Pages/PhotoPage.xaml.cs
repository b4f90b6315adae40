/*
 * Hosts a camera preview control. The constructor that takes a callback passes each captured
 * image's bytes to it, awaits it, then pops this page off the navigation stack on the main thread.
 */
using Xamarin.Forms;
using System;
using System.Threading.Tasks;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using Xamarin.Essentials;

using Questionnaire.Core.CustomControls;

namespace Questionnaire.Core.Pages
{
    public partial class PhotoPage : ContentPage
    {
        public PhotoPage()
        {
            InitializeComponent();
        }
        
        public PhotoPage(Func<byte[], Task> OnCapture)
        {
            InitializeComponent();
            this.cameraPreview.OnCaptureAction = async (imageBytes) =>
            {
                // A null callback is allowed, and the page still closes after a capture.
                if (OnCapture != null)
                    await OnCapture(imageBytes);

                // Close this window
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Navigation.PopAsync();
                });
            };
        }
    }
}
