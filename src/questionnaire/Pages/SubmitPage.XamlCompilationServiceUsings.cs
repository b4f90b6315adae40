using Questionnaire.Core.Models;
using Questionnaire.Core.Services;
using Questionnaire.Core.Utilities;
using Questionnaire.Core.ViewModels;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
    }
}
