/*
 * Drives a PDF annotation screen built around one in-memory document, PdfDocumentStream. Edits
 * include adding a page, deleting a page or layer, drawing a photo as a new layer, and replacing
 * the document with a photo or a picked PDF. Each edit loads the current stream, changes it, saves
 * it to a new MemoryStream and assigns that stream back, which raises the change notification
 * bound views see. Init must be given the viewer control before any tap, insert or delete call,
 * because those use PdfCtrl. Toolbar commands set Action, and ManageTap handles taps by that mode.
 * SaveAndExit passes the viewer's saved bytes out through the Saving event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Couchbase.Lite;
using Plugin.DeviceOrientation;
using Plugin.ImageEdit;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Questionnaire.Core.Interface;
using Questionnaire.Core.Models;
using Questionnaire.Core.Util;
using Syncfusion.ListView.XForms;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xamarin.Essentials;
using EventArgs = System.EventArgs;
using System.Threading;

namespace Questionnaire.Core.ViewModels
{
    public class PdfViewModel : BaseViewModel<PdfModel, CouchbaseContext>, IDisposable
    {
        private float _textSize = 26;
        private ACTION_TYPE _action = ACTION_TYPE.PAN;
        /// <summary>
        /// Null until Init runs; ManageTap, InsertPage and DeletePage dereference it.
        /// </summary>
        private SfPdfViewer PdfCtrl;
        /// <summary>
        /// Shared by both photo-tap handlers: a count of 1 means the first corner is stored in
        /// FirstTapPoint, and the second tap resets it to 0 and uses both points. PAN and TEXT taps
        /// also reset it.
        /// </summary>
        private int TapCount;
        private Point FirstTapPoint;
        List<string> _pdfLayers = new List<string>();
        private string _selectedPdfLayer;
        private string _freeTextImage = "bluehand.png";
        private Stream _pdfDocumentStream;
        private double _imageWidth;
        private double _imageHeight;
        private bool _isCanvasToPdf;
        private bool _freeTextOn;

        public bool TakingPhoto { get; set; }
        public bool CanExit { get; set; }

        /// <summary>
        /// Each getter returns a new Command instance on every read.
        /// </summary>
        public ICommand SelectPanCommand => new Command((param) => SelectPan(param));
        public ICommand SelectTextCommand => new Command((param) => SelectText(param));
        public ICommand SelectDrawCommand => new Command((param) => SelectDraw(param));
        public ICommand SelectUploadPhotoCommand => new Command((param) => SelectUploadPhoto(param));
        public ICommand SelectTakePhotoCommand => new Command((param) => SelectTakePhoto(param));
        public ICommand UploadPdfCommand => new Command(async (param) => await UploadPdfAsync(param));
        public ICommand CropUploadPhotoCommand => new Command(async (param) => await CropUploadPhotoAsync(param));
        public ICommand CropTakePhotoCommand => new Command(async (param) => await CropTakePhotoAsync(param));

        public ICommand InsertPageCommand => new Command(InsertPage);
        public ICommand DeletePageCommand => new Command(async (param) => await DeletePage());

        public ACTION_TYPE Action
        {
            get => _action;
            set
            {
                SetProperty(ref _action, value);
                RaisePropertyChanged(nameof(Action));
            }
        }

        /// <summary>
        /// For the current page, holds a "Page N" entry when the page comes after the original
        /// pages, followed by the page's layer names.
        /// </summary>
        public List<String> PdfLayers { get => _pdfLayers; set { SetProperty(ref _pdfLayers, value); RaisePropertyChanged(nameof(PdfLayers)); } }

        /// <summary>
        /// Any non-null selection makes CanDelete true, so the selection setter also notifies
        /// CanDelete.
        /// </summary>
        public string SelectedPdfLayer { get => _selectedPdfLayer; set { SetProperty(ref _selectedPdfLayer, value); RaisePropertyChanged(nameof(RaisePropertyChanged)); RaisePropertyChanged(nameof(CanDelete)); } }

        public bool CanDelete => _selectedPdfLayer != null;

        public float TextSize { get => _textSize; set { SetProperty(ref _textSize, value); RaisePropertyChanged(nameof(TextSize)); } }

        public Stream PdfDocumentStream
        {
            get
            {
                return _pdfDocumentStream;
            }
            set
            {
                _pdfDocumentStream = value;
                SetProperty(ref _pdfDocumentStream, value);
                // This notification is raised on every assignment, whatever SetProperty decides.
                RaisePropertyChanged(nameof(PdfDocumentStream));
            }
        }

        public double ImageWidth { get => _imageWidth; set => SetProperty(ref _imageWidth, value); }

        public double ImageHeight { get => _imageHeight; set => SetProperty(ref _imageHeight, value); }

        public bool IsCanvasToPdf { get => _isCanvasToPdf; set { SetProperty(ref _isCanvasToPdf, value); RaisePropertyChanged(nameof(IsCanvasToPdf)); } }
        public bool FreeTextOn { get => _freeTextOn; set => SetProperty(ref _freeTextOn, value); }
        public string FreeTextImage { get => _freeTextImage; set { SetProperty(ref _freeTextImage, value); RaisePropertyChanged(nameof(FreeTextImage)); } }

        /// <summary>
        /// Pages numbered above this count are treated as added pages and can be deleted whole. A
        /// value of 0 is replaced by the viewer's page count in Init.
        /// </summary>
        private int MinPdfPages { get; set; }
        private string Filename { get; set; }


        public event EventHandler<PdfEventArgs> Saving;
        public event EventHandler<EventArgs> TriggerFreeText;

        /// <summary>
        /// The view height is the main page height minus 170 units, matching the image editor
        /// screen.
        /// </summary>
        public PdfViewModel(CouchbaseContext session, Stream stream, int minPdfPages, string filename, 
                            bool isCanvasToPdf = false) : base(session)
        {
            PdfDocumentStream = stream;
            IsCanvasToPdf = isCanvasToPdf;
            MinPdfPages = minPdfPages;
            Filename = filename;
            TextSize = 22f;
            ImageWidth = Application.Current.MainPage.Width;
            ImageHeight = Application.Current.MainPage.Height - 170;
        }

        /// <summary>
        /// With MinPdfPages at 0 and a 3-page document loaded, MinPdfPages becomes 3, so only pages
        /// 4 and later get a deletable "Page N" entry.
        /// </summary>
        public void Init(SfPdfViewer pdfCtrl)
        {
            PdfCtrl = pdfCtrl;
            if(MinPdfPages == 0)
                MinPdfPages = PdfCtrl.PageCount;
        }

        /// <summary>
        /// Each Select method only switches the mode and raises TriggerFreeText; the actual
        /// handling of taps happens later in ManageTap.
        /// </summary>
        private void SelectPan(object param)
        {
            Action = ACTION_TYPE.PAN;
            TriggerFreeText?.Invoke(this, new EventArgs());
        }

        private void SelectText(object param)
        {
            Action = ACTION_TYPE.TEXT;
            TriggerFreeText?.Invoke(this, new EventArgs());
        }

        private void SelectDraw(object param)
        {
            Action = ACTION_TYPE.DRAW;

            TriggerFreeText?.Invoke(this, new EventArgs());
        }

        private void SelectUploadPhoto(object param)
        {
            Action = ACTION_TYPE.UPLOAD;

            TriggerFreeText?.Invoke(this, new EventArgs());
        }

        private void SelectTakePhoto(object param)
        {
            Action = ACTION_TYPE.TAKE_PHOTO;

            TriggerFreeText?.Invoke(this, new EventArgs());
        }

        private void CreatePdf(byte[] data)
        {
            // Replaces the whole document with a single page that shows the resized photo at its
            // own size in the top-left corner.
            var pdfDocument = new PdfDocument();
            var page = pdfDocument.Pages.Add();
            var graphics = page.Graphics;

            // need to resize original photo to smaller one in order to prevent timeout issue on BE
            var resizedPhoto = data.ResizeImageIOS(Constants.PdfImageMinLength);

            var memoryStream = new MemoryStream(resizedPhoto);
            var image = new PdfBitmap(memoryStream);
            graphics.DrawImage(image, 0, 0);

            var outputStream = new MemoryStream();

            pdfDocument.Save(outputStream);
            pdfDocument.Close(true);
            PdfDocumentStream = outputStream;
        }

        /// <summary>
        /// Create Pdf doc from user's uploaded photo
        /// </summary>
        /// <param name="data"></param>
        private void CreatePdf(Stream data)
        {
            var pdfDocument = new PdfDocument();
            var page = pdfDocument.Pages.Add();
            var graphics = page.Graphics;
              
            var image = new PdfBitmap(data);
            // The image is stretched to 500 by 800 points whatever its aspect ratio, and the
            // result replaces the current document.
            graphics.DrawImage(image, 0, 0, 500, 800);

            var outputStream = new MemoryStream();

            pdfDocument.Save(outputStream);
            pdfDocument.Close(true);
            PdfDocumentStream = outputStream;
        }

        /// <summary>
        /// Gets a photo through the platform IPicturePicker service and replaces the document with
        /// a one-page PDF of that photo. Any exception is shown to the user in an alert.
        /// </summary>
        public async Task CropUploadPhotoAsync(object param)
        {
            try
            {
                TakingPhoto = true;
                //To get image from photo library
                PictureWithJpegInfo file = await DependencyService.Get<IPicturePicker>().GetImageStreamAsync();
                if (file.Stream == null)
                    return;
                
                CreatePdf(file.Stream);
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync(ex.Message);
            }

            TakingPhoto = false;
        }

        public async Task CropTakePhotoAsync(object param)
        {
        }

        /// <summary>
        /// The picker is limited to PDF types, and the file name is also checked for a "pdf"
        /// ending, ignoring case. Because the stream is assigned only at the end, an exception
        /// leaves the current document unchanged.
        /// </summary>
        public async Task UploadPdfAsync(object param)
        {
            try
            {
                var options = new PickOptions
                {
                    FileTypes = FilePickerFileType.Pdf
                };

                var pdfFile = await FilePicker.PickAsync(options);

                if(pdfFile != null && pdfFile.FileName.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
                {
                    PdfDocumentStream = await pdfFile.OpenReadAsync();
                }
            }
            catch (Exception ex)
            {
            }

        }

        private void SetFreeTextOn()
        {
            FreeTextOn = !FreeTextOn;
        }

        /// <summary>
        /// Rebuilds the layer list for the page now shown. Any error is ignored, so the list keeps
        /// its previous contents.
        /// </summary>
        public void PageChanged(int fromPageNumber, int toPageNumber)
        {
            try
            {
                ReloadLayers(toPageNumber);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Page numbers are 1-based, which is why the page index is toPageNumber - 1. Example: with
        /// MinPdfPages at 3, moving to page 5, which has two layers, gives ["Page 5", "Layer 1",
        /// "Layer 2"]. The selection is always cleared.
        /// </summary>
        private void ReloadLayers(int toPageNumber)
        {
            var pageLayers = new List<string>();
            if (toPageNumber > MinPdfPages)
            {
                pageLayers.Add($"Page {toPageNumber}");
            }

            var loadedDocument = new PdfLoadedDocument(PdfDocumentStream);
            var page = loadedDocument.Pages[toPageNumber - 1] as PdfLoadedPage;
            for (int i = 0; i < page.Layers.Count; i++)
            {
                var layer = page.Layers[i].Name;
                pageLayers.Add(layer);
            }
            loadedDocument = null;

            PdfLayers = pageLayers;
            SelectedPdfLayer = null;
        }

        /// <summary>
        /// Appends a blank page at the end of the document and moves the viewer to it. The page
        /// count is read before the main-thread block runs, so the count plus 1 is the new last
        /// page. The selection is cleared right away, without waiting for that block.
        /// </summary>
        private void InsertPage()
        {
            var currentPage = PdfCtrl.PageCount;
            Device.BeginInvokeOnMainThread(() =>
            {
                var loadedDocument = new PdfLoadedDocument(PdfDocumentStream);
                var page = loadedDocument.Pages.Add();

                var outputStream = new MemoryStream();
                loadedDocument.Save(outputStream);
                PdfDocumentStream = outputStream;

                PdfCtrl.PageNumber = currentPage + 1;
            });
            SelectedPdfLayer = null;
        }

        /// <summary>
        /// Needs a non-null SelectedPdfLayer, as CanDelete requires, and asks the user to confirm
        /// first. A selection containing "Page" removes the whole current page; any other selection
        /// removes the named layer from that page and from PdfLayers.
        /// </summary>
        private async Task DeletePage()
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                var currentPage = PdfCtrl.PageNumber;
                if (!await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig { Message = "Do you really want to delete " + SelectedPdfLayer + "?" }))
                    return;

                var loadedDocument = new PdfLoadedDocument(PdfDocumentStream);
                var isPage = SelectedPdfLayer.Contains("Page");
                if (isPage)
                {
                    loadedDocument.Pages.RemoveAt(currentPage - 1);
                }
                else
                {
                    var page = loadedDocument.Pages[currentPage - 1] as PdfLoadedPage;
                    page.Layers.Remove(SelectedPdfLayer);

                    PdfLayers.Remove(SelectedPdfLayer);
                    RaisePropertyChanged(nameof(PdfLayers));
                }

                var outputStream = new MemoryStream();
                loadedDocument.Save(outputStream);
                PdfDocumentStream = outputStream;

                // After a page is removed, the viewer moves back one page unless it is already on
                // page 1. After a layer is removed, the viewer stays on the same page and the
                // selection is cleared.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (isPage)
                    {
                        if (currentPage > 1)
                            PdfCtrl.PageNumber = currentPage - 1;
                    }
                    else
                    {
                        SelectedPdfLayer = null;
                        PdfCtrl.PageNumber = currentPage;
                    }
                });
                loadedDocument = null;
            });
        }

        /// <summary>
        /// The annotation mode is reset to None on every tap before the mode is checked. PAN and
        /// TEXT clear the tap count and set the viewer mode on the main thread. The photo modes go
        /// to the two-tap handlers. DRAW has no case, so a DRAW tap does nothing beyond that reset.
        /// </summary>
        public async Task ManageTap(TouchInteractionEventArgs e)
        {
            PdfCtrl.AnnotationMode = AnnotationMode.None;

            switch (Action)
            {
                case ACTION_TYPE.PAN:
                    TapCount = 0;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PdfCtrl.AnnotationMode = AnnotationMode.None;
                    });
                    break;
                case ACTION_TYPE.TEXT:
                    TapCount = 0;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PdfCtrl.AnnotationMode = AnnotationMode.FreeText;
                    });
                    break;
                case ACTION_TYPE.UPLOAD:
                    await ProcessTapToUplodPhoto(e);
                    break;
                case ACTION_TYPE.TAKE_PHOTO:
                    await ProcessTapToTakePhoto(e);
                    break;
            }
        }

        /// <summary>
        /// The first tap stores one corner. The second tap picks a photo and draws it as a new
        /// layer in the rectangle between the two taps. Afterwards the viewer is set back to the
        /// page number that was read at the start.
        /// </summary>
        private async Task ProcessTapToUplodPhoto(TouchInteractionEventArgs e)
        {

            var currentPage = PdfCtrl.PageNumber;



            TapCount++;
            if (TapCount == 1)
            {
                FirstTapPoint = e.Position;
            }
            else
            {
                TapCount = 0;

                try
                {
                    TakingPhoto = true;
                    //To get image from photo library
                    PictureWithJpegInfo imageFile = await DependencyService.Get<IPicturePicker>().GetImageStreamAsync();
                    if (imageFile.Stream == null) return;
                 
                    CreatePdfOverlay(e.PageNumber, imageFile.Stream, FirstTapPoint, e.Position);
                }
                catch (Exception ex)
                {
                    await UserDialogs.Instance.AlertAsync(ex.Message);
                }

               
                TakingPhoto = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    PdfCtrl.PageNumber = currentPage;
                });
            }
        }

        /// <summary>
        /// Works like the upload handler, but uses the camera. When the device is not upright, the
        /// photo is rotated by GetRotationDegree and saved again as JPEG at quality 80 on a
        /// background thread before it is placed.
        /// </summary>
        private async Task ProcessTapToTakePhoto(TouchInteractionEventArgs e)
        {
            TapCount++;
            if (TapCount == 1)
            {
                FirstTapPoint = e.Position;
            }
            else
            {
                TapCount = 0;

                try
                {
                    TakingPhoto = true;
                    MediaFile mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions());
                    if (mediaFile == null) return;

                    var degree = GetRotationDegree();
                    if (degree > 0)
                    {
                        // rotating the image according to device orientation
                        using (var memStream = new MemoryStream())
                        {
                            mediaFile.GetStream().CopyTo(memStream);
                            using (var image = await CrossImageEdit.Current.CreateImageAsync(memStream.ToArray()))
                            {

                                var rotatedData = await Task.Run(() => image.Rotate(degree).ToJpeg(80));

                                using (var memStreamData = new MemoryStream(rotatedData))
                                {
                                    CreatePdfOverlay(e.PageNumber, memStreamData, FirstTapPoint, e.Position);
                                    memStreamData.Close();
                                }
                            }
                            memStream.Close();
                        }
                    }
                    else
                    {
                        // portrait camera orientation
                        CreatePdfOverlay(e.PageNumber, mediaFile.GetStream(), FirstTapPoint, e.Position);
                    }
                }
                catch (Exception ex)
                {
                    await UserDialogs.Instance.AlertAsync(ex.Message);
                }

                TakingPhoto = false;
            }
        }

        /// <summary>
        /// Landscape gives 90, LandscapeFlipped gives 270 and PortraitFlipped gives 180. Every
        /// other orientation, portrait included, gives 0, which means no rotation.
        /// </summary>
        private float GetRotationDegree()
        {
            float degree = 0;
            switch (CrossDeviceOrientation.Current.CurrentOrientation)
            {
                case Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Landscape:
                    degree = 90;
                    break;
                case Plugin.DeviceOrientation.Abstractions.DeviceOrientations.LandscapeFlipped:
                    degree = 270;
                    break;
                case Plugin.DeviceOrientation.Abstractions.DeviceOrientations.PortraitFlipped:
                    degree = 180;
                    break;
            }

            return degree;
        }


        /// <summary>
        /// The new layer's number comes from the page's last layer name with "Layer " removed. For
        /// example, a last layer "Layer 3" gives a new layer "Layer 4", and a page with no layers
        /// gives "Layer 1". A last name that is not in that form makes int.Parse throw, and the tap
        /// handlers catch that and show an alert.
        /// </summary>
        public void CreatePdfOverlay(int pageNumber, Stream stream, Point start, Point end)
        {
            var loadedDocument = new PdfLoadedDocument(PdfDocumentStream);
            var page = loadedDocument.Pages[pageNumber - 1] as PdfLoadedPage;
            var currentIndex = 0;
            if(page.Layers.Count > 0)
            {
                var lastLayer = page.Layers[page.Layers.Count - 1].Name;
                currentIndex = int.Parse(lastLayer.Replace("Layer ", ""));
            }
            var layerName = $"Layer {currentIndex + 1}";

            var layer = page.Layers.Add($"{layerName}");
            var graphics = layer.Graphics;
            PdfLayers.Add(layerName);
            RaisePropertyChanged(nameof(PdfLayers));

            PdfImage image = Syncfusion.Pdf.Graphics.PdfImage.FromStream(stream);
            // Example: start (100,200) and end (300,500) draw the image at (100,200) with a size
            // of 200 by 300. The size is simply end minus start.
            graphics.DrawImage(image, (float)start.X, (float)start.Y, (float)(end.X - start.X), (float)(end.Y - start.Y));

            var outputStream = new MemoryStream();
            loadedDocument.Save(outputStream);
            PdfDocumentStream = outputStream;
        }

        /// <summary>
        /// The saved stream's bytes go out through Saving together with MinPdfPages and Filename.
        /// The screen navigates back only when CanExit is set. The flag is then cleared, so the
        /// next save keeps the screen open unless CanExit is set again.
        /// </summary>
        public void SaveAndExit(DocumentSaveInitiatedEventArgs args)
        {
            MemoryStream pdfStream = args.SaveStream as MemoryStream;
            SaveData(pdfStream.ToArray(), MinPdfPages, Filename);

            System.Threading.Thread.Sleep(250);     // to give saving data a bit time

            pdfStream.Close();
            pdfStream.Dispose();
            if (CanExit)
            {
                CanExit = false;
                RequestBack();
            }
        }

        /// <summary>
        /// Handlers run synchronously inside this call.
        /// </summary>
        public void SaveData(byte[] content, int minPdfPages, string filename)
        {
            Saving?.Invoke(this, new PdfEventArgs(content, minPdfPages, filename));
        }

        public void Dispose()
        {
            Model.Dispose();    
            GC.Collect();

        }
    }
}
