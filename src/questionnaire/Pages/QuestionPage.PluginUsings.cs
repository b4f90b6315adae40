using System.Net.Http;
using System.Runtime.InteropServices.ComTypes;
using Acr.UserDialogs;
using Plugin.CurrentActivity;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Questionnaire.Core.Models.Question;
using Questionnaire.Core.Services;
using Questionnaire.Core.Utilities;
using Questionnaire.Core.Utilities.MediaAudio;
using Questionnaire.Core.Utilities.Video;
using Syncfusion.SfPopupLayout.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.Models.Location;
using Questionnaire.Core.Models.MultimediaQuestion;
using Questionnaire.Core.Models.PhotoSet;
using Questionnaire.Core.Models.Question.Stratification;
using Questionnaire.Core.Repository;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms.StyleSheets;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
    }
}
