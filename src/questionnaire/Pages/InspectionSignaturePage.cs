/*
 * Collects a finger-drawn signature. A touch effect on the white grid around the canvas feeds
 * OnTouchAction, which builds one SKPath per touch id and moves it to the finished strokes on
 * release. Every event invalidates the canvas, whose PaintSurface handler redraws finished and
 * unfinished strokes through Draw. Save reuses Draw on an offscreen surface, so the JPEG matches
 * the screen.
 */
using System.Collections.Generic;
using System.Linq;
using Questionnaire.Core.TouchTracking;
using Questionnaire.Core.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    // The signature page (missing from the project, plainest form): the user signs with a finger on the pad; Save hands
    // the strokes as a JPEG to the view model, which raises Saving; Clear starts over; back leaves without saving.
    public class InspectionSignaturePage : BasePage<InspectionSignatureViewModel>
    {
        /// <summary>
        /// Finished strokes in drawing order; Clear empties this list but leaves strokes still
        /// under a finger.
        /// </summary>
        readonly List<SKPath> _strokes = new List<SKPath>();
        /// <summary>
        /// Strokes under way, keyed by touch id, so several fingers draw separate lines.
        /// </summary>
        readonly Dictionary<long, SKPath> _inProgress = new Dictionary<long, SKPath>();
        readonly SKCanvasView _pad;

        public InspectionSignaturePage(InspectionSignatureViewModel model)
            : base(model)
        {
            Title = "Signature";
            _pad = new SKCanvasView { StyleId = "SignaturePad", HeightRequest = 300 };
            _pad.PaintSurface += (sender, e) => Draw(e.Surface.Canvas);
            var touch = new TouchEffect { Capture = true };
            touch.TouchAction += OnTouchAction;
            var padFrame = new Grid { BackgroundColor = Color.White, Children = { _pad } };
            padFrame.Effects.Add(touch);
            var clear = new Button { Text = "Clear" };
            clear.Clicked += (sender, e) =>
            {
                _strokes.Clear();
                _pad.InvalidateSurface();
            };
            var save = new Button { Text = "Save" };
            save.Clicked += (sender, e) => Save();
            Content = new StackLayout
            {
                Children =
                {
                    new Label { Text = "Sign below" },
                    padFrame,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { clear, save } }
                }
            };
        }

        /// <summary>
        /// Every event ends with a repaint, even one for an id with no stroke under way.
        /// </summary>
        void OnTouchAction(object sender, TouchActionEventArgs args)
        {
            var point = new SKPoint((float)args.Location.X, (float)args.Location.Y);
            switch (args.Type)
            {
                case TouchActionType.Pressed:
                    var path = new SKPath();
                    path.MoveTo(point);
                    // A new press with a reused id replaces that unfinished path.
                    _inProgress[args.Id] = path;
                    break;
                case TouchActionType.Moved:
                    if (_inProgress.TryGetValue(args.Id, out var moving))
                    {
                        moving.LineTo(point);
                    }
                    break;
                case TouchActionType.Released:
                    // The release adds a final segment, so a press and release with no moves still
                    // leaves a dot, drawn by the round stroke caps.
                    if (_inProgress.Remove(args.Id, out var done))
                    {
                        done.LineTo(point);
                        _strokes.Add(done);
                    }
                    break;
                case TouchActionType.Cancelled:
                    // A cancelled touch drops its stroke entirely.
                    _inProgress.Remove(args.Id);
                    break;
            }
            _pad.InvalidateSurface();
        }

        void Draw(SKCanvas canvas)
        {
            canvas.Clear(SKColors.White);
            using (var paint = new SKPaint { Color = SKColors.Black, Style = SKPaintStyle.Stroke, StrokeWidth = 4, IsAntialias = true, StrokeCap = SKStrokeCap.Round })
            {
                foreach (var path in _strokes.Concat(_inProgress.Values))
                {
                    canvas.DrawPath(path, paint);
                }
            }
        }

        // The strokes on white, the pad's size, as a JPEG; nothing signed leaves without saving.
        void Save()
        {
            if (_strokes.Count == 0)
            {
                Navigation.PopAsync();
                return;
            }

            // Width and Height are truncated to whole pixels and strokes keep their touch
            // coordinates, so a pad 350.6 wide gives a 350-pixel-wide image.
            using (var surface = SKSurface.Create(new SKImageInfo((int)_pad.Width, (int)_pad.Height)))
            {
                Draw(surface.Canvas);
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 90))
                {
                    // The view model receives the encoded JPEG bytes at quality 90.
                    ViewModel.Save(data.ToArray());
                }
            }
        }
    }
}
