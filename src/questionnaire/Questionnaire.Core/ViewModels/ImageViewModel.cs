/*
 * Backs an image-editing page. It holds the base and blank images and the editor size, and its
 * commands act on the SfImageEditor passed as the command parameter: they add a picked or camera
 * photo, add a text element, or reset the picture. A photo stream opens a FlipImageViewModel page,
 * and when that page raises Saving the returned image is placed on the editor as a movable 200x200
 * view. SaveAndExit turns the editor's saved stream into bytes, raises this class's Saving with
 * them and navigates back.
 */
using Xamarin.Forms;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Linq;
using Acr.UserDialogs;
using Syncfusion.SfPopupLayout.XForms;
using Questionnaire.Core.Models;
using Questionnaire.Core.Helper;
using Syncfusion.SfImageEditor.XForms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Questionnaire.Core.Interface;
using System.IO;
using Xamarin.Essentials;

namespace Questionnaire.Core.ViewModels
{
    public class ImageViewModel : BaseViewModel<ImageModel, CouchbaseContext>, IDisposable
    {
        private ImageSource _imageData;
        private ImageSource _imageBlank;
        private double _imageWidth;
        private double _imageHeight;

        /// <summary>
        /// Raised by SaveAndExit with the full saved image as a byte array, so subscribers never
        /// hold the editor's stream.
        /// </summary>
        public event EventHandler<EventArgs<byte[]>> Saving;

        /// <summary>
        /// Each getter builds a new Command on every read, and every handler casts its parameter to
        /// SfImageEditor, so a binding must pass the editor itself.
        /// </summary>
        public ICommand OverlayUploadPhotoCommand => new Command<object>(async (param) => await OverlayUploadPhotoAsync(param));
        public ICommand OverlayTakePhotoCommand => new Command<object>(async (param) => await OverlayTakePhotoAsync(param));
        public ICommand OverlayClearCommand => new Command<object>(async (param) => await OverlayClearAsync(param));
        public ICommand OverlayTextCommand => new Command<object>(async (param) => await OverlayTextAsync(param));
        /// <summary>
        /// Set while a picker or camera call is awaited and cleared on both the success and
        /// exception paths; it raises no change notification.
        /// </summary>
        public bool TakingPhoto { get; set; }

        public ImageSource ImageData
        {
            get
            {
                return _imageData;
            }
            set
            {
                SetProperty(ref _imageData, value, nameof(ImageData));
            }
        }

        public ImageSource ImageBlank
        {
            get
            {
                return _imageBlank;
            }
            set
            {
                SetProperty(ref _imageBlank, value, nameof(ImageBlank));
            }
        }

        public double ImageWidth
        {
            get
            {
                return _imageWidth;
            }
            set
            {
                SetProperty(ref _imageWidth, value, nameof(ImageWidth));
            }
        }

        public double ImageHeight
        {
            get
            {
                return _imageHeight;
            }
            set
            {
                SetProperty(ref _imageHeight, value, nameof(ImageHeight));
            }
        }

        public ImageViewModel(CouchbaseContext session, ImageSource imageData, ImageSource imageBlank = null)
        : base(session)
        {
            ImageBlank = imageBlank;
            ImageData = imageData;
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            // The size comes from the main page when this object is built, with the height reduced
            // by 170. Before layout, Xamarin.Forms reports -1 for these values.
            ImageWidth = Application.Current.MainPage.Width;
            ImageHeight = Application.Current.MainPage.Height - 170;
        }

        public void Init()
        {

        }

        private void AddImageToCanvas(SfImageEditor imageEditor, Stream stream)
        {
            // A null stream, for example from a cancelled pick, adds nothing and opens no flip
            // page.
            if (stream == null)
            {
                return;
            }

            FlipImageViewModel svm = new FlipImageViewModel(Model.UserSession, stream);
            // The handler is attached before navigation so it is already in place when the flip
            // page saves. Editor changes are posted to the main thread whatever thread raises
            // Saving.
            svm.Saving += (sender, e) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var view = new Image
                    {
                        HeightRequest = 200,
                        WidthRequest = 200,
                        Rotation = 90,
                        Source = ImageSource.FromStream(() => e.Value)
                    };

                    CustomViewSettings customViewSettings = new CustomViewSettings();
                    imageEditor.AddCustomView(view, customViewSettings);
                    // Enabling rotation and free panning for all elements lets the user move and
                    // turn the added photo after it is placed.
                    imageEditor.RotatableElements = ImageEditorElements.All;
                    imageEditor.PanningMode = PanningMode.Free;
                });
            };

            RequestNavigation(svm);
        }

        public async Task OverlayUploadPhotoAsync(object param)
        {
            var imageEditor = (SfImageEditor)param;
            try
            {
                TakingPhoto = true;

                // Any exception here, including a null result from the picker service, goes to the
                // catch, which only clears TakingPhoto.
                PictureWithJpegInfo info = await DependencyService.Get<IPicturePicker>().GetImageStreamAsync();
                AddImageToCanvas(imageEditor, info.Stream);
                TakingPhoto = false;
            }
            catch (Exception ex)
            {
                TakingPhoto = false;
            }
        }

        public async Task OverlayTakePhotoAsync(object param)
        {
            var imageEditor = (SfImageEditor)param;
            try
            {
                TakingPhoto = true;

                // Plugin.Media can return null when the user cancels. GetStream then throws, and
                // the catch clears TakingPhoto.
                MediaFile file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions());

                AddImageToCanvas(imageEditor, file.GetStream());
                TakingPhoto = false;
            }
            catch
            {
                TakingPhoto = false;
            }
        }

        public async Task OverlayClearAsync(object param)
        {
            var imageEditor = (SfImageEditor)param;

            var confirmResult = await UserDialogs.Instance.ConfirmAsync("Do you really want to clear image?", "Clear Image", "Yes", "No");
            if (confirmResult)
            {
                // Only after the user confirms is ImageData replaced by the Canvas6by5.png file
                // image, which reaches bound views through the property change.
                ImageData = ImageSource.FromFile("Canvas6by5.png");
            }
        }

        public async Task OverlayTextAsync(object param)
        {
            var imageEditor = (SfImageEditor)param;

            // Adds a text element reading "Text" at fixed bounds. The following lines auto-select
            // it for editing and allow every element to be rotated and panned freely.
            imageEditor.AddText(text: "Text", textSettings: new TextSettings
            {
                Color = Color.Black,
                FontSize = 11,
                FontFamily = "Tohoma",
                Bounds = new Rectangle(35, 50, 10, 10),
                TextEffects = TextEffects.Mask
            });

            imageEditor.EnableAutoSelectText = true;
            imageEditor.RotatableElements = ImageEditorElements.All;
            imageEditor.PanningMode = PanningMode.Free;
        }

        public void SaveAndExit(ImageSavingEventArgs args)
        {
            // The stream is copied into memory before Saving is raised, so handlers get bytes that
            // stay valid after the editor's stream is closed and detached below.
            using (MemoryStream stream = new MemoryStream())
            {
                args.Stream.CopyTo(stream);
                Saving?.Invoke(this, new EventArgs<byte[]>(stream.ToArray()));
                args.Stream.Close();
            }

            args.Stream = null;

            // Subscribers run synchronously inside Invoke, so the byte hand-off is finished before
            // the page is popped.
            RequestBack();
        }

        public void Dispose()
        {
            // Releases the model's resources. GC.Collect only forces a collection afterwards.
            Model.Dispose();

            //https://docs.microsoft.com/en-us/dotnet/framework/unmanaged-code/debugging-memory-issues
            //Debug ===> Ctrl + Alt + A  ===> GC.Collect()
            GC.Collect();
        }
    }
}
