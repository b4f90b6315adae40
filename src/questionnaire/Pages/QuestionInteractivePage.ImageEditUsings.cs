using Xamarin.Forms;
using Questionnaire.Core.ViewModels;
using Xamarin.CommunityToolkit.Behaviors;
using Syncfusion.SfListView.XForms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.Models;
using Plugin.CurrentActivity;
using ImageEdit;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
    }
}
