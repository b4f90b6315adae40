/*
 * Holds one image for an editor screen. The constructor wraps the given stream in an ImageSource
 * and sizes the view from the main page: full width, and 170 units less than its height. When the
 * editor saves, SaveAndExit raises Saving with the edited stream and only then navigates back, so
 * subscribers get the stream before the page closes. Dispose disposes the model and forces a
 * garbage collection.
 */
using System;
using System.IO;
using Couchbase.Lite;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Models;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.ViewModels
{
    public class FlipImageViewModel : BaseViewModel<FlipImageModel, CouchbaseContext>, IDisposable

    {
        private double _imageWidth;
        private double _imageHeight;
        private ImageSource _imageData;

        public ImageSource ImageData
        {
            get => _imageData;
            set
            {
                SetProperty(ref _imageData, value);
                RaisePropertyChanged(nameof(ImageData));
            }
        }

        public double ImageWidth { get => _imageWidth; set => SetProperty(ref _imageWidth, value); }
        public double ImageHeight { get => _imageHeight; set => SetProperty(ref _imageHeight, value); }

        public event EventHandler<EventArgs<Stream>> Saving;

        public FlipImageViewModel(CouchbaseContext session, Stream stream) : base(session)
        {
            // The factory returns the one captured stream on every call and does not open a new
            // one.
            ImageData = ImageSource.FromStream(() => stream);
            ImageWidth = Application.Current.MainPage.Width;
            ImageHeight = Application.Current.MainPage.Height - 170;
        }

        public void Init()
        {
        }

        public void SaveAndExit(ImageSavingEventArgs args)
        {
            Saving?.Invoke(this, new EventArgs<Stream>(args.Stream));
            RequestBack();
        }

        public void Dispose()
        {
            Model.Dispose();
            GC.Collect();
        }
    }
}
