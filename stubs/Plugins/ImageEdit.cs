// Stand-in for Plugin.ImageEdit (CrossImageEdit, IEditableImage): image rotation and JPEG encoding done with SkiaSharp.
using System;
using System.Threading.Tasks;
using Plugin.ImageEdit.Abstractions;
using SkiaSharp;

namespace Plugin.ImageEdit.Abstractions
{
    public interface IEditableImage : IDisposable
    {
        IEditableImage Rotate(float degree);

        byte[] ToJpeg(int quality = 90);
    }

    public interface IImageEdit
    {
        Task<IEditableImage> CreateImageAsync(byte[] imageArray);
    }
}

namespace Plugin.ImageEdit
{
    public static class CrossImageEdit
    {
        public static IImageEdit Current { get; } = new ImageEditImplementation();
    }

    public class ImageEditImplementation : IImageEdit
    {
        public Task<IEditableImage> CreateImageAsync(byte[] imageArray)
        {
            return Task.Run<IEditableImage>(() => new EditableImage(SKBitmap.Decode(imageArray)
                ?? throw new ArgumentException("The bytes are not an image", nameof(imageArray))));
        }
    }

    internal sealed class EditableImage : IEditableImage
    {
        private SKBitmap _bitmap;

        public EditableImage(SKBitmap bitmap)
        {
            _bitmap = bitmap;
        }

        public IEditableImage Rotate(float degree)
        {
            var rotated = SkiaImages.Rotate(_bitmap, degree);
            _bitmap.Dispose();
            _bitmap = rotated;
            return this;
        }

        public byte[] ToJpeg(int quality = 90)
        {
            return SkiaImages.Jpeg(_bitmap, quality);
        }

        public void Dispose()
        {
            _bitmap?.Dispose();
            _bitmap = null;
        }
    }

    internal static class SkiaImages
    {
        // Clockwise by the given degrees, onto a canvas just large enough for the turned image.
        public static SKBitmap Rotate(SKBitmap source, float degrees)
        {
            var radians = degrees * Math.PI / 180;
            var cos = Math.Round(Math.Abs(Math.Cos(radians)), 6);
            var sin = Math.Round(Math.Abs(Math.Sin(radians)), 6);
            var width = (int)Math.Ceiling(source.Width * cos + source.Height * sin);
            var height = (int)Math.Ceiling(source.Width * sin + source.Height * cos);
            var result = new SKBitmap(width, height, source.ColorType, source.AlphaType);
            using (var canvas = new SKCanvas(result))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.Translate(width / 2f, height / 2f);
                canvas.RotateDegrees(degrees);
                canvas.Translate(-source.Width / 2f, -source.Height / 2f);
                canvas.DrawBitmap(source, 0, 0);
            }
            return result;
        }

        public static byte[] Jpeg(SKBitmap bitmap, int quality)
        {
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
            {
                return data.ToArray();
            }
        }
    }
}
