/*
 * Platform code lets the user pick a picture, which comes back with its EXIF data.
 */
using System.Threading.Tasks;

namespace Questionnaire.Core.Interface
{
    public interface IPicturePicker
    {
        Task<PictureWithJpegInfo> GetImageStreamAsync();
    }
}
