// Stand-in for Syncfusion.SfImageEditor.XForms (SfImageEditor): overlays images and texts on the source image and saves the result, drawn with SkiaSharp;
// its toolbar is two buttons, Rotate (the image a quarter turn clockwise) and Save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SkiaSharp;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    [Flags]
    public enum ImageEditorElements
    {
        None = 0,
        Text = 1,
        CustomView = 2,
        Shape = 4,
        All = Text | CustomView | Shape
    }

    public enum PanningMode
    {
        SingleFinger,
        Free
    }

    public enum TextEffects
    {
        None,
        Mask
    }

    public class CustomViewSettings
    {
    }

    public class TextSettings
    {
        public Color Color { get; set; } = Color.Black;

        public float FontSize { get; set; } = 20;

        public string FontFamily { get; set; }

        /// <summary>Where the text goes, in percent of the image's width and height.</summary>
        public Rectangle Bounds { get; set; }

        public TextEffects TextEffects { get; set; }
    }

    public class ItemSelectedEventArgs : EventArgs
    {
    }

    public class ImageSavingEventArgs : EventArgs
    {
        public Stream Stream { get; set; }

        public bool Cancel { get; set; }
    }

    public class SfImageEditor : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor), null);

        private readonly List<View> _customViews = new List<View>();
        private readonly List<KeyValuePair<string, TextSettings>> _texts = new List<KeyValuePair<string, TextSettings>>();

        private readonly List<Element> _toolbar = new List<Element>();
        private int _quarterTurns;

        public SfImageEditor()
        {
            var rotate = new Button { Text = "Rotate" };
            rotate.Clicked += (s, e) => _quarterTurns = (_quarterTurns + 1) % 4;
            var save = new Button { Text = "Save" };
            save.Clicked += (s, e) => Save();
            _toolbar.Add(rotate);
            _toolbar.Add(save);
            OnChildAdded(rotate);
            OnChildAdded(save);
        }

        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        /// <summary>
        /// Any other verb (MAIL, RCPT, AUTH or one this stub does not know) gets 250 here. An SMTP
        /// server checks these commands: it answers an unknown command with 500 and DATA sent
        /// before any recipient with 503.
        /// </summary>
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public override IReadOnlyList<Element> LogicalChildren => _toolbar;

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        /// <summary>
        /// EnableAutoSelectText, RotatableElements and PanningMode are stored here and never read,
        /// so they change nothing in drawing or saving.
        /// </summary>
        public bool EnableAutoSelectText { get; set; }

        public ImageEditorElements RotatableElements { get; set; }

        public PanningMode PanningMode { get; set; }

        /// <summary>Where unsaved-by-the-app images go (the device's pictures folder).</summary>
        public static string PicturesFolder => Path.Combine(Environment.GetEnvironmentVariable("ONYX_DATA_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "onyx"), "Pictures");

        /// <summary>
        /// settings is ignored, and Save later draws only an Image view, always centred at its
        /// requested size, skipping any other kind of view. Syncfusion shows any view added this
        /// way.
        /// </summary>
        public void AddCustomView(View view, CustomViewSettings settings)
        {
            _customViews.Add(view);
        }

        public void AddText(string text, TextSettings textSettings)
        {
            _texts.Add(new KeyValuePair<string, TextSettings>(text, textSettings ?? new TextSettings()));
        }

        /// <summary>
        /// The toolbar's save (host entry point): draws the image with its views (centred, rotated) and texts, raises
        /// ImageSaving with a JPEG stream, and unless cancelled writes the JPEG to <see cref="PicturesFolder"/>.
        /// </summary>
        public void Save()
        {
            byte[] jpeg;
            using (var source = Turn(Decode(Source), _quarterTurns))
            {
                int width = source?.Width ?? (int)Math.Max(1, WidthRequest);
                int height = source?.Height ?? (int)Math.Max(1, HeightRequest);
                using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
                {
                    var canvas = surface.Canvas;
                    canvas.Clear(SKColors.White);
                    if (source != null)
                    {
                        canvas.DrawBitmap(source, 0, 0);
                    }
                    foreach (var view in _customViews)
                    {
                        DrawView(canvas, view, width, height);
                    }
                    foreach (var text in _texts)
                    {
                        DrawText(canvas, text.Key, text.Value, width, height);
                    }
                    using (var image = surface.Snapshot())
                    using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 90))
                    {
                        jpeg = data.ToArray();
                    }
                }
            }
            var args = new ImageSavingEventArgs { Stream = new MemoryStream(jpeg) };
            ImageSaving?.Invoke(this, args);
            if (!args.Cancel)
            {
                Directory.CreateDirectory(PicturesFolder);
                File.WriteAllBytes(Path.Combine(PicturesFolder, "ImageEditor_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".jpg"), jpeg);
            }
        }

        private static SKBitmap Turn(SKBitmap bitmap, int quarterTurns)
        {
            if (bitmap == null || quarterTurns == 0)
            {
                return bitmap;
            }
            var odd = quarterTurns % 2 == 1;
            var turned = new SKBitmap(odd ? bitmap.Height : bitmap.Width, odd ? bitmap.Width : bitmap.Height);
            using (var canvas = new SKCanvas(turned))
            {
                canvas.Translate(turned.Width / 2f, turned.Height / 2f);
                canvas.RotateDegrees(90 * quarterTurns);
                canvas.DrawBitmap(bitmap, -bitmap.Width / 2f, -bitmap.Height / 2f);
            }
            bitmap.Dispose();
            return turned;
        }

        private static void DrawView(SKCanvas canvas, View view, int width, int height)
        {
            using (var bitmap = Decode((view as Image)?.Source))
            {
                if (bitmap == null)
                {
                    return;
                }
                float w = view.WidthRequest > 0 ? (float)view.WidthRequest : bitmap.Width;
                float h = view.HeightRequest > 0 ? (float)view.HeightRequest : bitmap.Height;
                canvas.Save();
                canvas.Translate(width / 2f, height / 2f);
                canvas.RotateDegrees((float)view.Rotation);
                canvas.DrawBitmap(bitmap, new SKRect(-w / 2, -h / 2, w / 2, h / 2));
                canvas.Restore();
            }
        }

        /// <summary>
        /// TextEffects is never read, so Mask text is drawn plainly in its color, unlike
        /// Syncfusion.
        /// </summary>
        private static void DrawText(SKCanvas canvas, string text, TextSettings settings, int width, int height)
        {
            var color = settings.Color;
            using (var typeface = SKTypeface.FromFamilyName(settings.FontFamily))
            using (var font = new SKFont(typeface, settings.FontSize))
            using (var paint = new SKPaint { IsAntialias = true, Color = new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255)) })
            {
                float x = (float)(settings.Bounds.X * width / 100);
                float y = (float)(settings.Bounds.Y * height / 100) + settings.FontSize;
                canvas.DrawText(text ?? string.Empty, x, y, SKTextAlign.Left, font, paint);
            }
        }

        /// <summary>The bitmap an image source names (a file or a stream); null when there is none or it cannot be read.</summary>
        private static SKBitmap Decode(ImageSource source)
        {
            byte[] bytes = null;
            if (source is FileImageSource file && File.Exists(file.File))
            {
                bytes = File.ReadAllBytes(file.File);
            }
            else if (source is StreamImageSource stream && stream.Stream != null)
            {
                // The stream stays open: the app may hand the same stream to another image later.
                var data = stream.Stream(CancellationToken.None).GetAwaiter().GetResult();
                if (data != null)
                {
                    if (data.CanSeek)
                    {
                        data.Position = 0;
                    }
                    var copy = new MemoryStream();
                    data.CopyTo(copy);
                    bytes = copy.ToArray();
                }
            }
            return bytes == null ? null : SKBitmap.Decode(bytes);
        }
    }
}
