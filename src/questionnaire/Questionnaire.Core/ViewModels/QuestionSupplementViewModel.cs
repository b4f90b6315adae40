/*
 * Edits the extra data attached to one question cell: its comment, its failed reasons, and its
 * photo and PDF attachments. Init must run first because it supplies the navigation and the two
 * list views that the photo and PDF commands use. Init then loads predefined comments and failed
 * reasons on a background task and, in quick-photo mode, opens the camera at once. Photos from the
 * picker, the camera or the photo page all go through SaveImageStream, which adds a MediaInfo to
 * Cell.Images and refreshes the image list filter. PDF and photo edits open PdfViewModel or
 * ImageViewModel and apply their Saving results to the cell, while deletions set an entry's Mode
 * to delete. UpdateQuestionInfo writes the pending comment back, recomputes the cell's status
 * icons and raises OnExit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Acr.UserDialogs;
using ExifLib;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.ImageEdit;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Interface;
using Questionnaire.Core.Models;
using Questionnaire.Core.Pages;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.ViewModels
{
    public class QuestionSupplementViewModel : BaseViewModel<QuestionSupplementModel, CouchbaseContext>, IDisposable
    {
        Xamarin.Forms.ImageSource _imgSource;

        /// <summary>
        /// These properties build a new Command on every read. The edit commands wrap synchronous
        /// methods, and the other handlers are awaited inside the lambda.
        /// </summary>
        public ICommand AddToCommentCommand { get { return new Command(AddToComment); } }
        public ICommand UploadPhotoCommand { get { return new Command(async () => await UploadPhotoAsync()); } }
        public ICommand TakePhotoCommand { get { return new Command(async () => await TakePhotoAsync()); } }
        public ICommand UploadPdfCommand { get { return new Command(() => UploadPdfAsync()); } }
        public ICommand DeletePhotoCommand { get { return new Command<MediaInfo>(async (param) => await DeletePhotoAsync(param)); } }
        public ICommand EditPhotoCommand { get { return new Command<MediaInfo>((param) => EditPhotoAsync(param)); } }
        public ICommand DeletePdfCommand { get { return new Command<MediaInfo>(async (param) => await DeletePdfAsync(param)); } }
        public ICommand EditPdfCommand { get { return new Command<MediaInfo>((param) => EditPdfAsync(param)); } }

        /// <summary>
        /// Navigation and the two list views are null until Init sets them, so any command that
        /// touches them depends on Init having run.
        /// </summary>
        INavigation Navigation { get; set; }
        SfListView ImageListView { get; set; }
        SfListView PdfListView { get; set; }

        public ImageSource ImgSource
        {
            get { return _imgSource; }
            set
            {
                SetProperty(ref _imgSource, value);

                RaisePropertyChanged("ImgSource");
            }
        }

        public BaseQuery<LookupCommentCellModel> CommentQuery { get; set; }
        public BaseQuery<FailedReasonListCellModel> FailedReasonQuery { get; set; }
        public List<LookupCommentCellModel> _commentItemList;
        public List<FailedReasonListCellModel> _failedReasonList;
        public List<LookupCommentCellModel> CommentItemList
        {
            get { return _commentItemList; }
            set
            {
                SetProperty(ref _commentItemList, value);

                RaisePropertyChanged("CommentItemList");
            }
        }
        public List<FailedReasonListCellModel> FailedReasonList
        {
            get { return _failedReasonList; }
            set
            {
                SetProperty(ref _failedReasonList, value);

                RaisePropertyChanged("FailedReasonList");
            }
        }

        /// <summary>
        /// True only while the picker or camera is open; the catch blocks reset it when either
        /// throws.
        /// </summary>
        public bool TakingPhoto { get; set; }

        public string ProjectName
        {
            get
            {
                return Model.UserSession.ProjectItem.ProjectName;
            }
        }

        bool _isControlEnabled = true;
        public bool IsControlEnabled
        {
            get { return _isControlEnabled; }
            set
            {
                _isControlEnabled = value;

                RaisePropertyChanged("IsControlEnabled");
            }
        }

        /// <summary>
        /// Starts false; Item_SelectionChanged keeps it true exactly while at least one predefined
        /// comment is selected.
        /// </summary>
        bool _isAddBtnEnabled;
        public bool IsAddBtnEnabled
        {
            get { return _isAddBtnEnabled; }
            set
            {
                _isAddBtnEnabled = value;

                RaisePropertyChanged("IsAddBtnEnabled");
            }
        }

        /// <summary>
        /// Holds the comment being edited. UpdateQuestionInfo copies it into the cell, although
        /// AddToComment also writes Cell.CommentText directly.
        /// </summary>
        string _tempCommentText = "";
        public string TempCommentText
        {
            get { return _tempCommentText; }
            set
            {
                SetProperty(ref _tempCommentText, value);
            }
        }

        QuestionCellModel _cell;
        public QuestionCellModel Cell
        {
            get { return _cell; }
            set
            {
                SetProperty(ref _cell, value);
            }
        }

        int _selectedTabIndex;
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                SetProperty(ref _selectedTabIndex, value);
            }
        }

        /// <summary>
        /// Failed-reason ids split from the cell's pipe-separated string, used only to preselect
        /// switches in LoadFailedReason. For example "3|7" gives ids 3 and 7, and an empty string
        /// gives a single empty id.
        /// </summary>
        List<string> FailedReasons { get; set; }
        bool QuickPhoto { get; set; }

        public QuestionSupplementViewModel(CouchbaseContext session, BaseQuery<LookupCommentCellModel> commentQuery, BaseQuery<FailedReasonListCellModel> failedReasonQuery, QuestionCellModel cell, int tabIndex, bool quickPhoto = false)
            : base(session)
        {
            // The backing field is set directly, so no change notification is raised during
            // construction.
            _cell = cell;
            SelectedTabIndex = tabIndex;
            CommentQuery = commentQuery;
            FailedReasonQuery = failedReasonQuery;
            // cell.FailedReasons must not be null, because Split is called on it here.
            FailedReasons = new List<string>(cell.FailedReasons.Split('|'));
            QuickPhoto = quickPhoto;
        }

        public void Init(INavigation navigation, SfListView ctrlImage, SfListView ctrlPdf)
        {
            Navigation = navigation;
            ImageListView = ctrlImage;
            PdfListView = ctrlPdf;
            // Passing false clears DisableIncomingEvent on every existing image of the cell.
            SetIncomingEvent(Cell.Images, false);
            // Same rule as the dropdown list, except that this line requires the session to have a
            // project item.
            IsControlEnabled = (!Model.UserSession.ProjectItem.Complete || !Model.UserSession.ProjectItem.IsReceivedByMonitor);
            IsAddBtnEnabled = false;
            // The comment text and both lookup lists are filled off the UI thread; the quick-photo
            // camera call is then posted back to the main thread.
            Task.Run(() =>
            {
                TempCommentText = Cell.CommentText;
                LoadPredefinedComment();
                LoadFailedReason();

                if (QuickPhoto)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            TakePhotoAsync();
                        }
                        catch
                        {

                        }
                    });
                }
            });
        }

        /// <summary>
        /// Filter predicate for the list views: entries flagged Deleted are hidden. The argument is
        /// cast to MediaInfo, so any other object type throws.
        /// </summary>
        public bool FilterPhotos(Object obj)
        {
            MediaInfo item = (MediaInfo)obj;

            return (!item.Deleted);
        }


        Timer _startCamera = new Timer();
        /// <summary>
        /// Stops and disposes the timer before opening the camera, so the handler fires at most
        /// once.
        /// </summary>
        private void _startCamera_Elapsed(object sender, ElapsedEventArgs e)
        {
            _startCamera.Stop();
            _startCamera.Dispose();
            TakePhotoAsync();
        }

        void LoadPredefinedComment()
        {
            var data = new List<LookupCommentCellModel>();
            // The result is enumerated directly, so this call yields the items themselves rather
            // than a task.
            var arr = Model.FetchPredefinedCommentAsync(CommentQuery, Cell.Qq_Id);
            foreach (var item in arr)
            {
                // Each item's selection change re-evaluates whether the add button should be
                // enabled.
                item.SelectionChanged += new EventHandler(Item_SelectionChanged);
                data.Add(item);
            }

            // Assigning a new list, instead of mutating the old one, raises the change
            // notification that makes bound views rebind.
            CommentItemList = data;
        }

        /// <summary>
        /// Scans the comment list and stops at the first selected item; any selection enables the
        /// add button, and none disables it.
        /// </summary>
        void Item_SelectionChanged(object sender, EventArgs e)
        {
            bool hasSelectiveItem = false;

            foreach (var item in CommentItemList)
            {
                if (item.Selected)
                {
                    hasSelectiveItem = true;
                    break;
                }
            }

            if (hasSelectiveItem)
                IsAddBtnEnabled = true;
            else
                IsAddBtnEnabled = false;
        }

        void LoadFailedReason()
        {
            var data = new List<FailedReasonListCellModel>();
            var arr = Model.FetchPredefinedFailedReasonAsync(FailedReasonQuery, Cell.Qq_Id);
            foreach (var item in arr)
            {
                // Matching is an exact string comparison against the ids parsed in the
                // constructor.
                if (FailedReasons.Contains(item.Id))
                {
                    item.Selected = true;
                }
                data.Add(item);
                // The handler is attached after the preselection above, so setting Selected during
                // loading does not rewrite Cell.FailedReasons.
                item.SwitchChanged += new EventHandler((sender1, args1) =>
                    {
                        FailedReasonChanged();
                    });
            }

            FailedReasonList = data;
        }

        private void SetIncomingEvent(ObservableCollection<MediaInfo> list, bool value)
        {
            foreach (var item in list)
            {
                item.DisableIncomingEvent = value;
            }
        }

        /// <summary>
        /// Joins every selected predefined comment with " | " and replaces the existing comment
        /// rather than appending. For example, selecting A and B gives "A | B". With nothing
        /// selected, the current text is left unchanged.
        /// </summary>
        private void AddToComment()
        {
            StringBuilder sb = new StringBuilder();

            Task.Run(() =>
            {
                foreach (var item in CommentItemList)
                {
                    if (item.Selected)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(" | ");
                        }
                        sb.Append(item.PredefinedComment);
                    }
                }

                if (sb.Length > 0)
                {
                    TempCommentText = sb.ToString();
                    Cell.CommentText = sb.ToString();
                }
            });
        }

        /// <summary>
        /// Rebuilds the whole id string from every switch, joined by "|" with no spaces. This
        /// mirrors the constructor's split: ids 3 and 7 give "3|7", and no selection gives an empty
        /// string.
        /// </summary>
        private void FailedReasonChanged()
        {
            StringBuilder sb = new StringBuilder();

            foreach (var item in FailedReasonList)
            {
                if (item.Selected)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("|");
                    }
                    sb.Append(item.Id);
                }
            }

            Cell.FailedReasons = sb.ToString();
        }

        /// <summary>
        /// Adds a photo from the picker, reading its location and capture time from EXIF data when
        /// present. A null result saves nothing.
        /// </summary>
        private async Task UploadPhotoAsync()
        {
            try
            {
                TakingPhoto = true;
                PictureWithJpegInfo photo = await (DependencyService.Get<IPicturePicker>()).GetImageStreamAsync();
                TakingPhoto = false;

                if (photo == null)
                {
                    return;
                }
                else
                {
                    // Zero coordinates and the current time are the fallbacks. Any failure in the
                    // EXIF block keeps whichever values were not yet converted; for example, if
                    // the latitude conversion throws, the converted longitude is kept, but the
                    // latitude and the time stay at their fallbacks.
                    double geoLocationX = 0;
                    double geoLocationY = 0;
                    DateTime timestamp = DateTime.Now;

                    try
                    {
                        // West longitudes and South latitudes get a sign of -1, so coordinates
                        // come out signed.
                        geoLocationX = Helpers.ConvertGeoLocationFromJpegInfo(photo.JPegInfo.GpsLongitude, photo.JPegInfo.GpsLongitudeRef == ExifGpsLongitudeRef.West ? -1 : 1);
                        geoLocationY = Helpers.ConvertGeoLocationFromJpegInfo(photo.JPegInfo.GpsLatitude, photo.JPegInfo.GpsLatitudeRef == ExifGpsLatitudeRef.South ? -1 : 1);
                        timestamp = Helpers.ConvertTimeFromJpegInfo(photo.JPegInfo.DateTimeOriginal);
                    }
                    catch
                    {

                    }

                    // Picked photos are saved with isTakenPhoto false, unlike camera photos.
                    SaveImageStream(Cell, photo.Stream, timestamp, false, geoLocationX, geoLocationY);
                }
            }
            catch (Exception exp)
            {
                await UserDialogs.Instance.AlertAsync("Upload is not working.  " + exp.Message, "Error");
                TakingPhoto = false;
            }
        }

        /// <summary>
        /// Checks the camera permission and requests it when it is not granted, then opens
        /// PhotoPage. PhotoPage receives HandlePhotoData as the callback for captured bytes.
        /// </summary>
        private async Task TakeDirectPhotoAsync()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.Camera>();
            }
            await Navigation.PushAsync(new PhotoPage(HandlePhotoData));
        }


        /// <summary>
        /// Saves the captured bytes on a background task, stamped with the current time and the
        /// session's location.
        /// </summary>
        public async Task HandlePhotoData(byte[] imageData)
        {
            await Task.Run(() =>
            {
                using (MemoryStream ms = new MemoryStream(imageData))
                {
                    SaveImageStream(Cell, ms, DateTime.Now, true, Model.UserSession.GeoLocationX, Model.UserSession.GeoLocationY);
                    ms.Close();
                }
            });
        }

        private void deletePhotoFile(String filename)
        {
            string directory = Path.GetDirectoryName(filename);
            string[] files = Directory.GetFiles(directory);
        }

        /// <summary>
        /// Opens the camera only when permission has already been granted; otherwise it shows an
        /// alert and does not request permission.
        /// </summary>
        private async Task TakePhotoAsync()
        {
            try
            {
                //Permission

                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {

                    TakingPhoto = true;
                    int quality = 30;

                    // RotateImage is off, so rotation is applied manually below. The plugin scales
                    // the photo to 25 percent of full size and compresses it at quality 30.
                    var photo = await CrossMedia.Current.TakePhotoAsync(
                        new StoreCameraMediaOptions
                        {
                            PhotoSize = PhotoSize.Custom,
                            RotateImage = false,
                            CustomPhotoSize = 25,
                            CompressionQuality = quality,
                            SaveMetaData = true,
                            SaveToAlbum = false
                        }

                    );

                    TakingPhoto = false;

                    if (photo == null)
                    {
                        return;
                    }

                    // If EXIF reading fails, an empty DateTimeOriginal is passed on to
                    // ConvertTimeFromJpegInfo.
                    JpegInfo info;
                    try
                    {
                        info = Helpers.GetPhotoInfo(photo.Path);
                    }
                    catch
                    {
                        info = new JpegInfo();
                        info.DateTimeOriginal = "";
                    }

                    // Camera photos take their location from the session, not from EXIF data.
                    double longitude = Model.UserSession.GeoLocationX;
                    double latitude = Model.UserSession.GeoLocationY;

                    // Any nonzero angle decodes the photo, rotates it and re-encodes it as JPEG at
                    // quality 80. An angle of 0 saves the original stream unchanged.
                    float degree = GetRotationDegree();

                    if (degree > 0)
                    {
                        using (var memStream = new MemoryStream())
                        {
                            photo.GetStream().CopyTo(memStream);
                            using (var image = await CrossImageEdit.Current.CreateImageAsync(memStream.ToArray()))
                            {
                                byte[] imageArray = await Task.Run(() =>
                                {
                                    return image.Rotate(degree).ToJpeg(80);
                                });
                                using (var stream = new MemoryStream(imageArray))
                                {
                                    SaveImageStream(Cell, stream, Helpers.ConvertTimeFromJpegInfo(info.DateTimeOriginal), true, longitude, latitude);
                                    stream.Close();
                                }
                            }

                            memStream.Close();
                        }
                    }
                    else
                    {
                        SaveImageStream(Cell, photo.GetStream(), Helpers.ConvertTimeFromJpegInfo(info.DateTimeOriginal), true, longitude, latitude);
                    }
                    photo.GetStream().Close();

                    // In quick-photo mode, the page closes on the main thread once the photo is
                    // saved.
                    if (QuickPhoto)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            RequestBack();
                        });
                    }
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync("Unable to take photos.", "Permissions Denied!");
                }
            }
            catch (Exception exp)
            {
                await UserDialogs.Instance.AlertAsync("Camera is not working.  " + exp.Message, "Error");
                TakingPhoto = false;
            }
        }

        /// <summary>
        /// Does nothing while editing is disabled. Otherwise it closes the swipe and opens the PDF
        /// editor on the stored bytes. On save, the entry is found by filename and its content,
        /// page minimum and update markers are replaced; if no entry matches, only the canvas icon
        /// is recomputed.
        /// </summary>
        public void EditPdfAsync(MediaInfo mediaInfo)
        {
            if (!IsControlEnabled) { return; }

            PdfListView.ResetSwipe(true);

            var ms = new MemoryStream(mediaInfo.Content);

            PdfViewModel viewModel = new PdfViewModel(Model.UserSession, ms, 1, mediaInfo.Filename);
            viewModel.Saving += (sender, e) =>
            {
                ms = null;
                PdfEventArgs args = e;
                if (!string.IsNullOrEmpty(args.Filename))
                {
                    int index = Helpers.GetImageIndexByFilename(Cell.Images, args.Filename);
                    if (index >= 0)
                    {
                        Cell.Images[index].Content = args.Content;
                        Cell.MinPdfPages = args.MinPdfPages;
                        Cell.SelectedImage = Cell.Images[index];
                        // The id is "Img" followed by twelve digits: a two-digit year, month, day,
                        // hour, minute and second.
                        Cell.SelectedImage.UpdatedId = "Img" + DateTime.Now.ToString("yyMMddHHmmss");
                        Cell.SelectedImage.Mode = "update";
                        Cell.SelectedImage.TagUpdateOnly = false;
                        Cell.UpdateImageList();
                    }
                }
                // The canvas icon is black when no active attachment remains and green otherwise.
                Cell.CanvasImageFile = Helpers.GetActiveImageCount(Cell.Images) == 0 ? "canvasblack.png" : "canvasgreen.png";
            };

            RequestNavigation(viewModel);
        }




        /// <summary>
        /// Opens the PDF editor on a new blank PDF with an empty filename. On save, an unknown
        /// filename adds a new "pdf" entry with zero coordinates and the current time, and a known
        /// filename updates that entry in place.
        /// </summary>
        private void UploadPdfAsync()
        {
            var ms = new MemoryStream(Helpers.CreateBlankPdf());

            PdfViewModel viewModel = new PdfViewModel(Model.UserSession, ms, 1, "");
            viewModel.Saving += (sender, e) =>
            {
                ms = null;
                PdfEventArgs args = e;
                if (!string.IsNullOrEmpty(args.Filename))
                {
                    int index = Helpers.GetImageIndexByFilename(Cell.Images, args.Filename);
                    if (index < 0) //add new to gallery
                    {
                        var mediaInfo = Helpers.CreateMediaInfo(args.Content, Cell, false, 0, 0, DateTime.Now, "pdf", args.Filename);
                        Cell.MinPdfPages = args.MinPdfPages;
                        Cell.Images.Add(mediaInfo);
                        Cell.SelectedImage = mediaInfo;
                        Cell.UpdateImageList();
                        mediaInfo.Mode = "update";
                    }
                    else //update the existing entry
                    {
                        Cell.Images[index].Content = args.Content;
                        Cell.MinPdfPages = args.MinPdfPages;
                        Cell.SelectedImage = Cell.Images[index];
                        Cell.SelectedImage.UpdatedId = "Img" + DateTime.Now.ToString("yyMMddHHmmss");
                        Cell.SelectedImage.Mode = "update";
                        Cell.SelectedImage.TagUpdateOnly = false;
                        Cell.UpdateImageList();
                    }
                }
                Cell.CanvasImageFile = Helpers.GetActiveImageCount(Cell.Images) == 0 ? "canvasblack.png" : "canvasgreen.png";
            };

            RequestNavigation(viewModel);
        }

        /// <summary>
        /// Maps the device orientation to a clockwise rotation: Portrait gives 90, PortraitFlipped
        /// 270 and LandscapeFlipped 180. Landscape and any other orientation give 0, which means no
        /// rotation.
        /// </summary>
        private float GetRotationDegree()
        {
            float degree = 0;
            DeviceOrientations degrees = CrossDeviceOrientation.Current.CurrentOrientation;
            switch (degrees)
            {
                case DeviceOrientations.Portrait:
                    degree = 90;
                    break;
                case DeviceOrientations.PortraitFlipped:
                    degree = 270;
                    break;
                case DeviceOrientations.LandscapeFlipped:
                    degree = 180;
                    break;
                default:
                    degree = 0;
                    break;
            }

            return degree;
        }



        /// <summary>
        /// A null stream does nothing. Otherwise the stream is copied into memory, wrapped as a
        /// "jpg" MediaInfo, added to the cell and made the selected image. The caller's stream is
        /// then closed.
        /// </summary>
        private void SaveImageStream(QuestionCellModel item, Stream stream, DateTime timestamp, bool isTakenPhoto = false, double geoLocX = 0, double geoLocY = 0)
        {
            if (stream != null)
            {
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);

                    MediaInfo imageInfo = Helpers.CreateMediaInfo(ms.ToArray(), item, isTakenPhoto, geoLocX, geoLocY, timestamp, "jpg");

                    item.Images.Add(imageInfo);

                    item.SelectedImage = imageInfo;
                    item.UpdateImageList();

                    imageInfo.Mode = "update";
                }
                stream.Close();

                // Callers may run on background tasks, as HandlePhotoData does, so the filter
                // refresh is posted to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ImageListView.DataSource.RefreshFilter();
                });
            }
        }

        /// <summary>
        /// Does nothing while editing is disabled. Otherwise it opens the image editor. On save,
        /// the edited bytes replace the entry's content, and the entry is marked as a full update
        /// rather than a tag-only update.
        /// </summary>
        public void EditPhotoAsync(MediaInfo mediaInfo)
        {
            if (!IsControlEnabled) { return; }

            ImageListView.ResetSwipe(true);

            ImageViewModel viewModel = new ImageViewModel(Model.UserSession, Helpers.ByteArrayToImageSource(mediaInfo.Content));
            viewModel.Saving += (sender, e) =>
            {
                mediaInfo.Content = e.Value;
                Cell.SelectedImage = mediaInfo;
                Cell.SelectedImage.UpdatedId = "Img" + DateTime.Now.ToString("yyMMddHHmmss");
                Cell.SelectedImage.Mode = "update";
                Cell.SelectedImage.TagUpdateOnly = false;
                Cell.UpdateImageList();
            };

            RequestNavigation(viewModel);
        }

        /// <summary>
        /// The swipe is reset before the enabled check, so it closes even when deleting is not
        /// allowed. The awaited task finishes once the work is queued to the main thread, not once
        /// the entry is marked.
        /// </summary>
        public async Task DeletePhotoAsync(MediaInfo mediaInfo)
        {
            ImageListView.ResetSwipe(true);
            if (!IsControlEnabled) { return; }

            await Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Cell.SelectedImage = mediaInfo;
                    Cell.SelectedImage.Mode = "delete";

                    Cell.UpdateImageList();
                    ImageListView.DataSource.RefreshFilter();
                });
            });
        }

        /// <summary>
        /// Same flow as DeletePhotoAsync, but it resets and refreshes the PDF list view.
        /// </summary>
        public async Task DeletePdfAsync(MediaInfo mediaInfo)
        {
            PdfListView.ResetSwipe(true);

            if (!IsControlEnabled) { return; }

            await Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Cell.SelectedImage = mediaInfo;
                    Cell.SelectedImage.Mode = "delete";

                    Cell.UpdateImageList();
                    PdfListView.DataSource.RefreshFilter();
                });
            });
        }

        public event EventHandler OnExit;

        /// <summary>
        /// Writes the pending comment back and then sets the icons. The note icon is green when the
        /// comment is non-blank. The failed icon is red when reasons are chosen, orange when the
        /// source still lists failed reasons, and empty otherwise. The camera icon is green with
        /// any active attachment, and red or default when there is none, depending on
        /// RequireAttachment.
        /// </summary>
        public void UpdateQuestionInfo()
        {
            Cell.CommentText = TempCommentText;
            Cell.UpdateData();
            Cell.NoteImageFile = (string.IsNullOrEmpty(Cell.CommentText.Trim()) ? "notedefault.png" : "notegreen.png");
            Cell.FailedImageFile = !string.IsNullOrEmpty(Cell.FailedReasons.Trim()) ? "failedred.png" : Cell.Source.GetArray("failedReasonList")?.Count > 0 ? "failedorange.png" : "";
            Cell.CameraImageFile = Helpers.GetActiveImageCount(Cell.Images) == 0 ? (Cell.RequireAttachment ? "camerared.png" : "cameradefault.png") : "cameragreen.png";

            // OnExit is raised last, so listeners see the cell already updated.
            OnExit?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Drops the queries and parsed reasons, disposes the model and then forces a garbage
        /// collection.
        /// </summary>
        public void Dispose()
        {
            CommentQuery = null;
            FailedReasonQuery = null;
            FailedReasons = null;
            Model.Dispose();
            GC.Collect();
        }
    }
}
