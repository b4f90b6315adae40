// Stand-in for ExifLib (ExifReader.ReadJpeg, JpegInfo): reads a JPEG's EXIF date and GPS position through MetadataExtractor.
using System;
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.Jpeg;

namespace ExifLib
{
    /// <summary>
    /// Reads a JPEG through MetadataExtractor into ExifLib's JpegInfo shape. It takes the first
    /// non-null original date and the GPS degrees, minutes and seconds, but only when a tag holds
    /// three rationals; otherwise zeros are kept. N, S, E and W references map to the enums, and
    /// MetadataExtractor parse errors become ExifLibException.
    /// </summary>
    public enum ExifGpsLatitudeRef
    {
        Unknown,
        North,
        South
    }

    public enum ExifGpsLongitudeRef
    {
        Unknown,
        East,
        West
    }

    public class JpegInfo
    {
        // "yyyy:MM:dd HH:mm:ss" as written by the camera; null when the photo has none.
        public string DateTimeOriginal;

        // Degrees, minutes, seconds.
        public double[] GpsLatitude = new double[3];

        public ExifGpsLatitudeRef GpsLatitudeRef = ExifGpsLatitudeRef.Unknown;

        public double[] GpsLongitude = new double[3];

        public ExifGpsLongitudeRef GpsLongitudeRef = ExifGpsLongitudeRef.Unknown;
    }

    public class ExifLibException : Exception
    {
        public ExifLibException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public static class ExifReader
    {
        public static JpegInfo ReadJpeg(Stream stream)
        {
            System.Collections.Generic.IReadOnlyList<MetadataExtractor.Directory> directories;
            try
            {
                directories = JpegMetadataReader.ReadMetadata(stream);
            }
            catch (Exception e) when (e is ImageProcessingException || e is JpegProcessingException)
            {
                throw new ExifLibException("Not a valid JPEG: " + e.Message, e);
            }
            var info = new JpegInfo();
            info.DateTimeOriginal = directories.OfType<ExifSubIfdDirectory>().Select(d => d.GetString(ExifDirectoryBase.TagDateTimeOriginal))
                .FirstOrDefault(s => s != null);
            var gps = directories.OfType<GpsDirectory>().FirstOrDefault();
            if (gps != null)
            {
                info.GpsLatitude = Degrees(gps, GpsDirectory.TagLatitude) ?? info.GpsLatitude;
                info.GpsLongitude = Degrees(gps, GpsDirectory.TagLongitude) ?? info.GpsLongitude;
                var latRef = gps.GetString(GpsDirectory.TagLatitudeRef);
                var lonRef = gps.GetString(GpsDirectory.TagLongitudeRef);
                info.GpsLatitudeRef = latRef == "N" ? ExifGpsLatitudeRef.North : latRef == "S" ? ExifGpsLatitudeRef.South : ExifGpsLatitudeRef.Unknown;
                info.GpsLongitudeRef = lonRef == "E" ? ExifGpsLongitudeRef.East : lonRef == "W" ? ExifGpsLongitudeRef.West : ExifGpsLongitudeRef.Unknown;
            }
            return info;
        }

        private static double[] Degrees(GpsDirectory gps, int tag)
        {
            var values = gps.GetRationalArray(tag);
            return values != null && values.Length == 3 ? values.Select(r => r.ToDouble()).ToArray() : null;
        }
    }
}
