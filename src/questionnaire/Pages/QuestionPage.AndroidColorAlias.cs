using Acr.UserDialogs;
using Android.App;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Plugin.CurrentActivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Syncfusion.SfPicker.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.Device;
using Questionnaire.Core.Controls;
using Questionnaire.Core.ViewModels;
using Color = Android.Graphics.Color;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
    }
}
