using Questionnaire.Core.Helpers.Controls;
using Questionnaire.Core.Services;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
        
    }
}
