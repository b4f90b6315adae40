/*
 * Backs a drawing surface where the user pans or deletes items, draws freehand strokes, places
 * text, and inserts picked or camera photos into a rectangle they drag. Raw touches enter through
 * OnTouchEffectAction, which scales the location to canvas pixels and routes it by event type to
 * the pressed, move and release handlers. Each of those handlers branches on the current Action
 * set by the Select commands. The handlers edit the shared CanvasControls list and InProgressPaths
 * dictionary and invalidate the view, and OnCanvasViewPaintSurface repaints everything and keeps a
 * snapshot in FinalImage for saving. Init must run before any touch or command, since it supplies
 * the canvas view and the text popup and loads the stored controls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Questionnaire.Core.Interface;
using Questionnaire.Core.Util;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Questionnaire.Core.TouchTracking;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.XForms.PopupLayout;
using Plugin.Media;

using Questionnaire.Core.Helper;
using Questionnaire.Core.Models;
using Questionnaire.Core.Tranforms;

namespace Questionnaire.Core.ViewModels
{
    public class CanvasViewViewModel : BaseViewModel<CanvasViewModel, CouchbaseContext>, IDisposable
    {
        #region Private Variables

        /// <summary>
        /// Set once in the constructor from the main page size, with 170 taken off the height.
        /// </summary>
        private double _canvasWidth;
        private double _canvasHeight;
        /// <summary>
        /// Text typed into the popup; AcceptNumberDialog turns it into a control and then empties
        /// it.
        /// </summary>
        private string _dlgCanvasText;
        private HexColor _selectedColor;
        private List<HexColor> _canvasColors;

        /// <summary>
        /// Popup shown at the touch location when the TEXT tool is pressed; supplied by Init.
        /// </summary>
        private SfPopupLayout DlgText;
        /// <summary>
        /// Canvas that every edit invalidates so OnCanvasViewPaintSurface runs again; supplied by
        /// Init.
        /// </summary>
        private SKCanvasView CanvasView;
        #endregion

        #region Commands

        /// <summary>
        /// Each Select command only switches Action, and the touch handlers act on it from the next
        /// press on.
        /// </summary>
        public ICommand SelectPanCommand => new Xamarin.Forms.Command((object param) =>
        {
            SelectPan(param);
        });

        public ICommand SelectTextCommand => new Xamarin.Forms.Command((object param) =>
        {
            SelectText(param);
        });

        public ICommand SelectDrawCommand => new Xamarin.Forms.Command((object param) =>
        {
            SelectDraw(param);
        });

        public ICommand SelectUploadPhotoCommand => new Xamarin.Forms.Command((object param) =>
        {
            SelectUploadPhoto(param);
        });

        public ICommand SelectTakePhotoCommand => new Xamarin.Forms.Command((object param) =>
        {
            SelectTakePhoto(param);
        });

        public ICommand SelectDeleteCommand => new Xamarin.Forms.Command((object param) =>
        {
            SelectDelete(param);
        });

        /// <summary>
        /// Asks for confirmation before removing every control.
        /// </summary>
        public ICommand ClearCommand => new Xamarin.Forms.Command(async (object param) =>
        {
            await ClearAsync(param);
        });

        public ICommand SaveCommand => new Xamarin.Forms.Command(async (object param) =>
        {
            await SaveAsync(param);
        });

        /// <summary>
        /// Accepting the text popup places its text at StartPoint.
        /// </summary>
        public ICommand AcceptNumberDlgCommand => new Xamarin.Forms.Command(async (object param) =>
        {
            await AcceptNumberDialog(param);
        });
        #endregion

        #region Delegation & Event Handling
        public event EventHandler<Core.Helper.EventArgs<byte[]>> Saving;
        #endregion

        #region Properties
        /// <summary>
        /// Key under which Model loads the controls in Init and saves them in SaveAsync and Save.
        /// </summary>
        private long Qqii_Id { get; set; }

        public double CanvasWidth
        {
            get { return _canvasWidth; }
            set
            {
                SetProperty(ref _canvasWidth, value);
            }
        }

        public double CanvasHeight
        {
            get { return _canvasHeight; }
            set
            {
                SetProperty(ref _canvasHeight, value);
            }
        }

        public string DlgCanvasText
        {
            get { return _dlgCanvasText; }
            set
            {
                SetProperty(ref _dlgCanvasText, value);
            }
        }

        /// <summary>
        /// Kept as text and turned into a size with float.Parse when a text control is created;
        /// starts at "35".
        /// </summary>
        public string SelectedFontSize
        {
            get { return _selectedFontSize; }
            set
            {
                SetProperty(ref _selectedFontSize, value);
            }
        }



        /// <summary>
        /// Hex value parsed at each use, for new text, new strokes, in-progress strokes and the
        /// selection rectangle; Init sets it to the second palette entry.
        /// </summary>
        public HexColor SelectedColor
        {
            get => _selectedColor;
            set
            {
                SetProperty(ref _selectedColor, value);
                RaisePropertyChanged("SelectedColor");
            }
        }

        /// <summary>
        /// Tool that decides how the touch handlers treat presses, moves and releases; starts as
        /// PAN.
        /// </summary>
        public ACTION_TYPE Action
        {
            get => _action;
            set
            {
                SetProperty(ref _action, value);
                RaisePropertyChanged("Action");
            }
        }

        public List<HexColor> CanvasColors
        {
            get => _canvasColors;
            set
            {
                SetProperty(ref _canvasColors, value);
            }
        }

        /// <summary>
        /// Snapshot of the last painted frame, null until the first paint; saving writes this
        /// image.
        /// </summary>
        SKImage FinalImage { get; set; }

        private string _selectedFontSize = "35";
        /// <summary>
        /// Set while the picture picker or camera call is running.
        /// </summary>
        public bool TakingPhoto { get; set; }
        #endregion

        #region Data
        /// <summary>
        /// One open stroke per touch Id, so several fingers can draw separate strokes at once.
        /// </summary>
        public Dictionary<long, SKPath> InProgressPaths = new Dictionary<long, SKPath>();
        /// <summary>
        /// Painted in list order, so later entries sit on top and FindControlInfo finds them first.
        /// </summary>
        List<TouchManipulationObject> CanvasControls = new List<TouchManipulationObject>();

        /// <summary>
        /// A default (all zero) rectangle means no selection; painting skips it in that case.
        /// </summary>
        public SKRect SelectionRect;
        /// <summary>
        /// Pixel position captured on a TEXT press where the next text control is placed.
        /// </summary>
        public SKPoint StartPoint;
        public long SelectedId;
        /// <summary>
        /// Holds the Index of the control being panned, not its list position; -1 while nothing is
        /// grabbed.
        /// </summary>
        public int SelectedIndex = -1;
        private ACTION_TYPE _action = ACTION_TYPE.PAN;
        #endregion

        #region Constructor

        /// <summary>
        /// Sizes the canvas from the current main page and fills the five-colour palette; nothing
        /// is drawn until Init.
        /// </summary>
        public CanvasViewViewModel(CouchbaseContext session, long qqii_Id) : base(session)
        {
            Qqii_Id = qqii_Id;

            CanvasWidth = Application.Current.MainPage.Width;
            CanvasHeight = Application.Current.MainPage.Height - 170;

            CanvasColors = new List<HexColor>();
            CanvasColors.Add(new HexColor { ColorText = "Black", HexValue = "#000000" });
            CanvasColors.Add(new HexColor { ColorText = "Blue", HexValue = "#0000FF" });
            CanvasColors.Add(new HexColor { ColorText = "Gray", HexValue = "#808080" });
            CanvasColors.Add(new HexColor { ColorText = "Green", HexValue = "#008080" });
            CanvasColors.Add(new HexColor { ColorText = "Red", HexValue = "#FF0000" });
        }
        #endregion

        #region Init
        /// <summary>
        /// Wires in the view's canvas and popup, replaces CanvasControls with the controls stored
        /// for Qqii_Id, and queues a redraw on the main thread.
        /// </summary>
        public void Init(SKCanvasView canvasView, SfPopupLayout dlgText)
        {
            CanvasView = canvasView;
            DlgText = dlgText;
            DlgCanvasText = string.Empty;

            CanvasControls = Model.Get(Qqii_Id);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CanvasView.InvalidateSurface();
            });
            // Palette entry 1, the blue one, is the starting colour.
            SelectedColor = CanvasColors[1];
        }
        #endregion

        #region Method

        /// <summary>
        /// Opens a FlipImageViewModel on the stream; when that view model raises Saving, the
        /// returned stream is added to the image editor as a rotatable 200 by 200 custom view. A
        /// null stream does nothing.
        /// </summary>
        void AddImageToCanvas(Syncfusion.SfImageEditor.XForms.SfImageEditor imageEditor, Stream stream)
        {
            if (stream != null)
            {
                var vm = new FlipImageViewModel(Model.UserSession, stream);
                vm.Saving += (object sender, Helper.EventArgs<Stream> e) =>
                {
                    // The editor is touched on the main thread because Saving may arrive from
                    // another thread.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Image image = new Image() { HeightRequest = 200, WidthRequest = 200 };
                        image.Rotation = 90;
                        // The factory hands back the same stream object each time the image source
                        // asks for it.
                        image.Source = ImageSource.FromStream(() => { return e.Value; });

                        Syncfusion.SfImageEditor.XForms.CustomViewSettings settings = new Syncfusion.SfImageEditor.XForms.CustomViewSettings();


                        imageEditor.AddCustomView(image, settings);
                        imageEditor.RotatableElements = Syncfusion.SfImageEditor.XForms.ImageEditorElements.CustomView;
                        imageEditor.PanningMode = Syncfusion.SfImageEditor.XForms.PanningMode.SingleFinger;
                    });
                };
                RequestNavigation(vm);

            }
        }
        #endregion

        #region Command Action

        void SelectPan(object param)
        {
            Action = ACTION_TYPE.PAN;
        }

        void SelectText(object param)
        {
            Action = ACTION_TYPE.TEXT;
        }

        void SelectDraw(object param)
        {
            Action = ACTION_TYPE.DRAW;
        }

        void SelectUploadPhoto(object param)
        {
            Action = ACTION_TYPE.UPLOAD;
        }

        void SelectTakePhoto(object param)
        {
            Action = ACTION_TYPE.TAKE_PHOTO;
        }

        void SelectDelete(object param)
        {
            Action = ACTION_TYPE.DELETE;
        }

        /// <summary>
        /// Runs the confirmation on a worker thread and waits there for the answer. Only on yes are
        /// the controls and the selection cleared, on the main thread.
        /// </summary>
        public async Task ClearAsync(object param)
        {
            await Task.Run(() =>
            {
                ConfirmConfig cfg = new ConfirmConfig() { Message = "Do you really want to clear the screen?" };

                bool resp = UserDialogs.Instance.ConfirmAsync(cfg).GetAwaiter().GetResult();

                if (resp)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CanvasControls.Clear();

                        // Resetting the selection stops the paint handler from drawing a leftover
                        // rectangle.
                        SelectionRect = new SKRect();

                        CanvasView.InvalidateSurface();
                    });
                }
            });
        }

        /// <summary>
        /// Hands the current controls and the last painted snapshot to Model on a worker thread.
        /// </summary>
        public async Task SaveAsync(object param)
        {
            await Task.Run(() =>
            {
                Model.Save(Qqii_Id, CanvasControls, FinalImage);
            });
        }

        /// <summary>
        /// Gets a picture through the IPicturePicker service and adds it as a bitmap control
        /// filling SelectionRect, with the next free Index.
        /// </summary>
        async Task UploadImageAsync()
        {
            try
            {
                TakingPhoto = true;
                PictureWithJpegInfo res = await Xamarin.Forms.DependencyService.Get<IPicturePicker>().GetImageStreamAsync();

                if (res != null)
                {
                    // The bitmap takes its bounds from SelectionRect, so the rectangle is cleared
                    // only after this call.
                    Helpers.CreateCanvasBitmap(CanvasControls, NextControlIndex(), res.Stream, SelectionRect);
                }
                SelectionRect = new SKRect();

                Device.BeginInvokeOnMainThread(() =>
                { 
                    CanvasView.InvalidateSurface();
                    // TakingPhoto drops back to false only once the redraw has been queued on the
                    // main thread.
                    TakingPhoto = false;
                });
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Takes a photo with default camera options and adds it as a bitmap control in
        /// SelectionRect. A cancelled capture returns null and only clears the selection.
        /// </summary>
        async Task TakePhotoAsync()
        {
            try
            {
                TakingPhoto = true;
                var photoResp = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions());
                
                if (photoResp != null)
                {
                    Helpers.CreateCanvasBitmap(CanvasControls, NextControlIndex(), photoResp.GetStream(), SelectionRect);
                }
                SelectionRect = new SKRect();

                Device.BeginInvokeOnMainThread(() =>
                {
                    CanvasView.InvalidateSurface();
                });
                TakingPhoto = false;
            }
            catch
            {
                // A failed capture still clears the flag, but leaves the selection rectangle in
                // place.
                TakingPhoto = false;
            }
        }

        /// <summary>
        /// Builds a text control on the main thread from the popup text, StartPoint, the current
        /// colour and the font size.
        /// </summary>
        public async Task AcceptNumberDialog(object param)
        {
            await Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // With the defaults, "35" becomes a 35-pixel size and the blue entry's
                    // "#0000FF" becomes the SKColor.
                    TouchManipulationText ctrl = new TouchManipulationText(DlgCanvasText, NextControlIndex(), StartPoint, SKColor.Parse(SelectedColor.HexValue), float.Parse(SelectedFontSize));

                    CanvasControls.Add(ctrl);

                    CanvasView.InvalidateSurface();

                    // Emptied so the next popup opens blank.
                    DlgCanvasText = string.Empty;
                });
            });
        }

        #endregion

        #region Utility Method

        /// <summary>
        /// Walks the list from the end so the topmost control under the point wins; returns null
        /// when nothing is hit.
        /// </summary>
        TouchManipulationObject FindControlInfo(SKCanvasView canvasView, TouchActionEventArgs args, SKPoint point)
        {
            for (var i = CanvasControls.Count - 1; i >= 0; i--)
            {
                var info = CanvasControls[i];
                if (info.HitTest(point))
                    return info;
            }

            return null;
        }

        /// <summary>
        /// Returns one more than the largest Index in use, or 0 for an empty list. Indexes 0, 3 and
        /// 1 give 4, and gaps left by deletes are not reused.
        /// </summary>
        private int NextControlIndex()
        {
            int next = 0;
            foreach (TouchManipulationObject c in CanvasControls)
            {
                if (c.Index >= next)
                    next = c.Index + 1;
            }
            return next;
        }

        /// <summary>
        /// With isInit the rectangle collapses onto the point; later points move Right or Bottom
        /// when at or past Left or Top, and move Left or Top otherwise. Starting at (100,100), a
        /// move to (150,80) sets Right to 150 and Top to 80, giving left 100, top 80, right 150,
        /// bottom 100.
        /// </summary>
        void SetSelectionRect(SKPoint pt, bool isInit = false)
        {
            if (isInit == true)
            {
                SelectionRect.Left = pt.X;
                SelectionRect.Top = pt.Y;
                SelectionRect.Right = pt.X;
                SelectionRect.Bottom = pt.Y;
            }
            else
            {

                if (pt.X >= SelectionRect.Left)
                {
                    SelectionRect.Right = pt.X;
                }
                else
                {
                    SelectionRect.Left = pt.X;
                }

                if (pt.Y >= SelectionRect.Top)
                {
                    SelectionRect.Bottom = pt.Y;
                }
                else
                {
                    SelectionRect.Top = pt.Y;
                }

            }
        }
        #endregion

        #region Canvas Event Handler

        public void TouchActionPressed(SKCanvasView canvasView, TouchActionEventArgs args, SKPoint point)
        {
            switch (this.Action)
            {
                case ACTION_TYPE.TEXT:
                    // The popup is placed in view coordinates, while the text is later drawn at
                    // the pixel position kept here.
                    StartPoint = Helpers.ConvertToPixel(canvasView, args.Location);
                    DlgText.Show(args.Location.X, args.Location.Y);
                    break;

                case ACTION_TYPE.DRAW:
                    // A repeated press for an Id that is already drawing is ignored, so its stroke
                    // is not restarted.
                    if (!InProgressPaths.ContainsKey(args.Id))
                    {
                        SKPath path = new SKPath();
                        path.MoveTo(Helpers.ConvertToPixel(canvasView, args.Location));

                        InProgressPaths.Add(args.Id, path);
                        canvasView.InvalidateSurface();
                    }
                    break;

                case ACTION_TYPE.UPLOAD:
                    {
                        SetSelectionRect(Helpers.ConvertToPixel(canvasView, args.Location), true);
                    }
                    break;

                case ACTION_TYPE.TAKE_PHOTO:
                    {
                        SetSelectionRect(Helpers.ConvertToPixel(canvasView, args.Location), true);
                    }
                    break;

                case ACTION_TYPE.PAN:
                    // The grabbed control's Index is recorded so the move and release handlers can
                    // find it again.
                    TouchManipulationObject ctrl = FindControlInfo(canvasView, args, point);
                    if (ctrl != null)
                    {
                        SelectedIndex = ctrl.Index;

                        ctrl.ProcessTouchEvent(args.Id, args.Type, point, Helpers.ConvertToPixel(canvasView, args.Location));
                    }
                    break;

                case ACTION_TYPE.DELETE:
                    {
                        TouchManipulationObject ctrl1 = FindControlInfo(canvasView, args, point);

                        if (ctrl1 != null)
                        {
                            // The confirmation waits on a worker thread so the touch handler
                            // returns at once; the removal itself runs on the main thread.
                            Task.Run(() =>
                            {
                                ConfirmConfig cfg1 = new ConfirmConfig() { Message = "Do you really want to delete?" };
                                bool opt1 = UserDialogs.Instance.ConfirmAsync(cfg1).GetAwaiter().GetResult();

                                if (opt1)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        CanvasControls.Remove(ctrl1);
                                        CanvasView.InvalidateSurface();
                                    });
                                }
                            });
                        }
                    }
                    break;

            }
        }
        /// <summary>
        /// Extends strokes, grows the photo rectangle or drags the grabbed control; other tools
        /// ignore moves.
        /// </summary>
        public void TouchActionMove(SKCanvasView canvasView, TouchActionEventArgs args, SKPoint point)
        {
            switch (this.Action)
            {
                case ACTION_TYPE.DRAW:
                    if (InProgressPaths.ContainsKey(args.Id))
                    {
                        SKPath path = InProgressPaths[args.Id];

                        path.LineTo(Helpers.ConvertToPixel(canvasView, args.Location));

                        canvasView.InvalidateSurface();
                    }
                    break;

                case ACTION_TYPE.UPLOAD:
                    {
                        SetSelectionRect(Helpers.ConvertToPixel(canvasView, args.Location));
                        canvasView.InvalidateSurface();
                    }
                    break;

                case ACTION_TYPE.TAKE_PHOTO:
                    {
                        SetSelectionRect(Helpers.ConvertToPixel(canvasView, args.Location));
                        canvasView.InvalidateSurface();
                    }
                    break;

                case ACTION_TYPE.PAN:
                    {
                        // Looks up the control grabbed on press by its Index; nothing moves if
                        // that press hit nothing.
                        TouchManipulationObject ctrl = CanvasControls.Find(x => x.Index == SelectedIndex);

                        if (ctrl != null)
                        {
                            ctrl.ProcessTouchEvent(args.Id, args.Type, point, Helpers.ConvertToPixel(canvasView, args.Location));
                            canvasView.InvalidateSurface();
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Ends a gesture: a stroke becomes a control, a photo rectangle starts the picker or
        /// camera, and a pan releases its control.
        /// </summary>
        public void TouchActionReleaseCanceled(SKCanvasView canvasView, TouchActionEventArgs args, SKPoint point)
        {
            switch (this.Action)
            {
                case ACTION_TYPE.DRAW:
                    if (InProgressPaths.ContainsKey(args.Id))
                    {
                        // Turns the finished stroke into a path control with width 6. Removing it
                        // from InProgressPaths afterwards keeps it from being painted twice.
                        TouchManipulationPath ctrl = new TouchManipulationPath(InProgressPaths[args.Id], NextControlIndex(), SKColor.Parse(SelectedColor.HexValue), 6);

                        CanvasControls.Add(ctrl);

                        InProgressPaths.Remove(args.Id);
                        canvasView.InvalidateSurface();
                    }
                    break;

                case ACTION_TYPE.UPLOAD:
                    {
                        SetSelectionRect(Helpers.ConvertToPixel(canvasView, args.Location));
                        // The upload starts without being awaited, so the handler returns while
                        // the picker is still open.
                        UploadImageAsync().GetAwaiter();
                    }
                    break;

                case ACTION_TYPE.TAKE_PHOTO:
                    {
                        SetSelectionRect(Helpers.ConvertToPixel(canvasView, args.Location));
                        // Like the upload case, the camera call runs on without being awaited.
                        TakePhotoAsync().GetAwaiter();
                    }
                    break;

                case ACTION_TYPE.PAN:
                    {
                        TouchManipulationObject ctrl = CanvasControls.Find(x => x.Index == SelectedIndex);

                        if (ctrl != null)
                        {
                            // Clearing SelectedIndex first means later moves find no control until
                            // the next press grabs one.
                            SelectedIndex = -1;
                            ctrl.ProcessTouchEvent(args.Id, args.Type, point, Helpers.ConvertToPixel(canvasView, args.Location));

                            canvasView.InvalidateSurface();
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// Scales the touch location from view units to canvas pixels. For a canvas 1080 pixels
        /// wide shown 360 units wide, a touch at X 120 becomes 120 × 1080 / 360 = 360.
        /// </summary>
        public void OnTouchEffectAction(SKCanvasView canvasView, TouchActionEventArgs args)
        {
            Point pt = args.Location;
            SKPoint point = new SKPoint((float)(canvasView.CanvasSize.Width * pt.X / canvasView.Width), (float)(canvasView.CanvasSize.Height * pt.Y / canvasView.Height));

            switch (args.Type)
            {
                case TouchActionType.Pressed: // Started
                    TouchActionPressed(canvasView, args, point);
                    break;

                case TouchActionType.Moved: // Moved
                    TouchActionMove(canvasView, args, point);
                    break;

                case TouchActionType.Released: // Released
                case TouchActionType.Cancelled: // Cancelled
                    // Released and Cancelled share one path, so a cancelled stroke is kept like a
                    // finished one.
                    TouchActionReleaseCanceled(canvasView, args, point);
                    break;
            }
        }


        /// <summary>
        /// Clears the canvas, paints the controls in list order, then the open strokes and the
        /// selection rectangle in the current colour, and finally stores a snapshot.
        /// </summary>
        public void OnCanvasViewPaintSurface(SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();



            foreach (TouchManipulationObject info1 in CanvasControls)
            {
                info1.Paint(canvas);
            }

            foreach (SKPath path in InProgressPaths.Values)
            {
                canvas.DrawPath(path, Helpers.GetPaint(SKColor.Parse(SelectedColor.HexValue), 6));
            }

            if (SelectionRect != new SKRect())
            {
                canvas.DrawRect(SelectionRect, Helpers.GetPaint(SKColor.Parse(SelectedColor.HexValue), 6));
            }

            // Taken after everything is drawn, so FinalImage also contains any open strokes and
            // the selection rectangle visible at that moment.
            FinalImage = surface.Snapshot();
        }
        #endregion
        #region Dispose Methods
        /// <summary>
        /// Synchronous form of SaveAsync, with the same controls and snapshot.
        /// </summary>
        public void Save()
        {
            Model.Save(Qqii_Id, CanvasControls, FinalImage);
        }
        /// <summary>
        /// Releases the model, then asks the garbage collector to run.
        /// </summary>
        public void Dispose()
        {
            Model.Dispose();
            GC.Collect();
        }
        #endregion
    }
}
