using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Questionnaire.Core.Controls;
using Questionnaire.Core.Helpers;
using Questionnaire.Core.Models;
using Questionnaire.Core.ViewModels;
using Syncfusion.Data.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using TimePicker = Syncfusion.XForms.Pickers.TimePicker;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
    }
}
