using System.IO;

namespace Questionnaire.Core.Interface
{
    // A picked picture: its data and the EXIF block read from it (GPS position, time taken).
    public class PictureWithJpegInfo
    {
        public Stream Stream { get; set; }
        public ExifLib.JpegInfo JPegInfo { get; set; }
    }
}
