using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.CurrentActivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Syncfusion.ListView.XForms;

using Questionnaire.Core.Interfaces;
using Questionnaire.Core.ViewModels;
using Xamarin.Essentials;
using Questionnaire.Core.Models;


namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
    }
}
