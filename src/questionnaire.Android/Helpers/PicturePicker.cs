/*
 * Implements IPicturePicker by starting a system chooser for openable images through MainActivity,
 * under PickImageId. It returns the task that MainActivity.OnActivityResult later completes with
 * the chosen image stream and EXIF data, or with null.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Questionnaire.Core.Interface;
using questionnaire.Droid;
using Questionnaire.Droid.Helpers;
[assembly: Dependency(typeof(PicturePicker))]

namespace Questionnaire.Droid.Helpers
{
    public class PicturePicker : IPicturePicker
    {
        public Task<PictureWithJpegInfo> GetImageStreamAsync()
        {
            var imageIntent = new Android.Content.Intent();
            imageIntent.SetType("image/*");
            imageIntent.SetAction(Android.Content.Intent.ActionGetContent);
            imageIntent.AddCategory(Android.Content.Intent.CategoryOpenable);

            ((Android.App.Activity)MainActivity.Instance).StartActivityForResult(
                Android.Content.Intent.CreateChooser(imageIntent, "Select Picture"), MainActivity.PickImageId);

            // Each call makes a new completion source that replaces the earlier one on the
            // activity, so only the most recent pick gets completed.
            MainActivity.Instance.PickImageTaskCompletionSource = new TaskCompletionSource<PictureWithJpegInfo>();
            return MainActivity.Instance.PickImageTaskCompletionSource.Task;
        }
    }

}
