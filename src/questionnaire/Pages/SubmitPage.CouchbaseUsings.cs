using Acr.UserDialogs;
using Android.Media;
using Couchbase.Lite;
using Newtonsoft.Json;
using Questionnaire.Core.ViewModels;
using Syncfusion.XForms.PopupLayout;
using System.Timers;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages {
    public partial class SubmitPage : BasePage<SubmitViewModel> {

    }
}
