using SignaturePad.Forms;
using Questionnaire.Core.ViewModels;
using Questionnaire.Core.Singleton;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
    }
}
