// Stand-in for Xamarin.Android's Android.Graphics (Bitmap, BitmapFactory, Color; pixels held by SkiaSharp).
using System;
using System.IO;
using Android.Content;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public static Color Transparent => new Color(0);

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public int ToArgb()
        {
            return _argb;
        }
    }

    public sealed class Bitmap : IDisposable
    {
        private readonly SKBitmap _bitmap;
        private readonly bool _mutable;

        internal Bitmap(SKBitmap bitmap, bool mutable)
        {
            _bitmap = bitmap;
            _mutable = mutable;
        }

        public enum CompressFormat
        {
            Jpeg,
            Png,
            Webp
        }

        public int Width => _bitmap.Width;

        public int Height => _bitmap.Height;

        // Android hands out ARGB ints of the (premultiplied) pixel; a fully transparent pixel is 0.
        public int GetPixel(int x, int y)
        {
            return unchecked((int)(uint)_bitmap.GetPixel(x, y));
        }

        /// <summary>
        /// Android reports a write to an immutable bitmap as Java.Lang.IllegalStateException. This
        /// stub throws InvalidOperationException instead, so code that catches the Java type does
        /// not see it here.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (!_mutable)
            {
                throw new InvalidOperationException("Bitmap is immutable (decode with Options.InMutable = true)");
            }
            _bitmap.SetPixel(x, y, new SKColor(unchecked((uint)color.ToArgb())));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var skFormat = format == CompressFormat.Jpeg ? SKEncodedImageFormat.Jpeg
                : format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Webp;
            using (var image = SKImage.FromBitmap(_bitmap))
            using (var data = image.Encode(skFormat, quality))
            {
                if (data == null)
                {
                    return false;
                }
                data.SaveTo(stream);
                return true;
            }
        }

        /// <summary>
        /// This frees the SkiaSharp pixels at once. On Xamarin.Android, Dispose only drops the
        /// managed peer of the Java bitmap, and the pixels go with Recycle or garbage collection.
        /// </summary>
        public void Dispose()
        {
            _bitmap.Dispose();
        }
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InMutable { get; set; }
        }

        // Returns null when the bytes are not an image, as Android does.
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            using (var codec = SKCodec.Create(new SKMemoryStream(bytes)))
            {
                if (codec == null)
                {
                    return null;
                }
                // ARGB_8888 as on Android: premultiplied, so a fully transparent pixel reads as 0.
                var bitmap = SKBitmap.Decode(codec, codec.Info.WithColorType(SKColorType.Bgra8888).WithAlphaType(SKAlphaType.Premul));
                return bitmap == null ? null : new Bitmap(bitmap, opts?.InMutable == true);
            }
        }
    }
}
