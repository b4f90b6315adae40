/*
 * Camera picks the rear or front camera and defaults to Rear. OnCaptureAction is a plain property,
 * not a bindable one; it takes a shot's bytes and returns a Task.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Questionnaire.Core.CustomControls
{
    public enum CameraOptions
    {
        Rear,
        Front
    }

    // The camera's live picture; the platform renderer hands each shot to OnCaptureAction.
    public class CameraPreview : View
    {
        public static readonly BindableProperty CameraProperty =
            BindableProperty.Create(nameof(Camera), typeof(CameraOptions), typeof(CameraPreview), CameraOptions.Rear);

        public CameraOptions Camera
        {
            get { return (CameraOptions)GetValue(CameraProperty); }
            set { SetValue(CameraProperty, value); }
        }

        public Func<byte[], Task> OnCaptureAction { get; set; }
    }
}
