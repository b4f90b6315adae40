using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

using Questionnaire.Services;
using Questionnaire.Services.Object;
using Questionnaire.Services.Network;
using Questionnaire.Controls.SfControls;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class QuestionPage : BasePage<ViewModels.QuestionViewModel>
    {
    }
}
