// Stand-in for Plugin.Media (CrossMedia.TakePhotoAsync, StoreCameraMediaOptions, MediaFile): the camera "takes" the
// photo file named by $ONYX_CAMERA_PHOTO (unset: the user cancelled) and stores it as the phone would, scaled,
// recompressed and turned upright per the options, under $ONYX_DATA_DIR/Pictures.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.ImageEdit;
using Plugin.Media.Abstractions;
using SkiaSharp;
using Essentials = Xamarin.Essentials;

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// Only Full and Custom exist here. Plugin.Media's PhotoSize also has Small, Medium, Large and
    /// MaxWidthHeight.
    /// </summary>
    public enum PhotoSize
    {
        Full,
        Custom
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        // Percent of the full size, for PhotoSize.Custom.
        public int CustomPhotoSize { get; set; } = 100;

        public int CompressionQuality { get; set; } = 100;

        public bool RotateImage { get; set; } = true;

        public bool SaveMetaData { get; set; } = true;

        /// <summary>
        /// Never read in this stub: the photo is written only under Pictures in the data folder.
        /// Plugin.Media also saves it to the public album when this is true.
        /// </summary>
        public bool SaveToAlbum { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        internal MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Only TakePhotoAsync is offered here. Plugin.Media's IMedia also has Initialize,
    /// IsCameraAvailable, IsTakePhotoSupported and the pick and video methods.
    /// </summary>
    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation : IMedia
    {
        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (await Essentials.Permissions.RequestAsync<Essentials.Permissions.Camera>() != Essentials.PermissionStatus.Granted)
            {
                throw new UnauthorizedAccessException("Camera permission was denied");
            }
            var photo = Environment.GetEnvironmentVariable("ONYX_CAMERA_PHOTO");
            if (string.IsNullOrEmpty(photo) || !File.Exists(photo))
            {
                Console.WriteLine("Camera: cancelled (ONYX_CAMERA_PHOTO names no file)");
                return null;
            }
            var data = Environment.GetEnvironmentVariable("ONYX_DATA_DIR");
            var folder = Path.Combine(string.IsNullOrEmpty(data)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "onyx") : data, "Pictures");
            Directory.CreateDirectory(folder);
            var name = "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
            var target = Path.Combine(folder, name + ".jpg");
            for (int i = 1; File.Exists(target); i++)
            {
                target = Path.Combine(folder, name + "_" + i + ".jpg");
            }
            File.WriteAllBytes(target, Develop(File.ReadAllBytes(photo), options ?? new StoreCameraMediaOptions()));
            Console.WriteLine("Camera: took " + Path.GetFileName(photo) + " -> " + target);
            return new MediaFile(target);
        }

        private static byte[] Develop(byte[] jpeg, StoreCameraMediaOptions options)
        {
            var percent = options.PhotoSize == PhotoSize.Custom ? Math.Clamp(options.CustomPhotoSize, 1, 100) : 100;
            var exif = JpegExif.FindApp1(jpeg);
            var orientation = exif == null ? 1 : JpegExif.Orientation(exif, 0);
            var degrees = !options.RotateImage ? 0 : orientation == 3 ? 180 : orientation == 6 ? 90 : orientation == 8 ? 270 : 0;
            if (percent == 100 && options.CompressionQuality >= 100 && degrees == 0)
            {
                return jpeg;
            }
            using (var original = SKBitmap.Decode(jpeg))
            {
                if (original == null)
                {
                    return jpeg;
                }
                var size = new SKImageInfo(Math.Max(1, original.Width * percent / 100), Math.Max(1, original.Height * percent / 100));
                using (var scaled = percent == 100 ? original.Copy() : original.Resize(size, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)))
                using (var upright = degrees == 0 ? scaled.Copy() : SkiaImages.Rotate(scaled, degrees))
                {
                    var result = SkiaImages.Jpeg(upright, Math.Clamp(options.CompressionQuality, 1, 100));
                    if (!options.SaveMetaData || exif == null)
                    {
                        return result;
                    }
                    if (degrees != 0)
                    {
                        JpegExif.Orientation(exif, 1);
                    }
                    return JpegExif.Insert(result, exif);
                }
            }
        }
    }

    // The EXIF block (APP1 segment) of a JPEG: found, its Orientation tag read or reset, and copied into another JPEG.
    internal static class JpegExif
    {
        public static byte[] FindApp1(byte[] jpeg)
        {
            for (int i = 2; i + 4 <= jpeg.Length && jpeg[i] == 0xFF && jpeg[i + 1] != 0xDA;)
            {
                var length = (jpeg[i + 2] << 8) | jpeg[i + 3];
                if (jpeg[i + 1] == 0xE1 && i + 10 <= jpeg.Length && jpeg[i + 4] == (byte)'E' && jpeg[i + 5] == (byte)'x')
                {
                    var segment = new byte[length + 2];
                    Array.Copy(jpeg, i, segment, 0, Math.Min(segment.Length, jpeg.Length - i));
                    return segment;
                }
                i += 2 + length;
            }
            return null;
        }

        // Reads the Orientation tag of IFD0 (1 when missing); a non-zero newValue replaces it.
        public static int Orientation(byte[] app1, int newValue)
        {
            const int tiff = 10;
            if (app1.Length < tiff + 8)
            {
                return 1;
            }
            var motorola = app1[tiff] == (byte)'M';
            int Read(int at, int size)
            {
                var value = 0;
                for (int k = 0; k < size; k++)
                {
                    value = (value << 8) | app1[at + (motorola ? k : size - 1 - k)];
                }
                return value;
            }
            var ifd = tiff + Read(tiff + 4, 4);
            var count = ifd + 2 <= app1.Length ? Read(ifd, 2) : 0;
            for (int e = 0; e < count && ifd + 2 + e * 12 + 12 <= app1.Length; e++)
            {
                var entry = ifd + 2 + e * 12;
                if (Read(entry, 2) == 0x0112)
                {
                    if (newValue != 0)
                    {
                        app1[entry + 8 + (motorola ? 0 : 1)] = 0;
                        app1[entry + 8 + (motorola ? 1 : 0)] = (byte)newValue;
                    }
                    return Read(entry + 8, 2);
                }
            }
            return 1;
        }

        // Puts the EXIF segment after the SOI marker (and after a JFIF APP0 segment, if any).
        public static byte[] Insert(byte[] jpeg, byte[] app1)
        {
            var at = 2;
            if (jpeg.Length > 6 && jpeg[2] == 0xFF && jpeg[3] == 0xE0)
            {
                at += 2 + ((jpeg[4] << 8) | jpeg[5]);
            }
            var result = new byte[jpeg.Length + app1.Length];
            Array.Copy(jpeg, 0, result, 0, at);
            Array.Copy(app1, 0, result, at, app1.Length);
            Array.Copy(jpeg, at, result, at + app1.Length, jpeg.Length - at);
            return result;
        }
    }
}
