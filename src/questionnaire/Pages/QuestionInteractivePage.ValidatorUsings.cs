using Xamarin.Forms;

using Xamarin.Forms.Xaml;

using Questionnaire.Core.ViewModels;
using Xamarin.Forms.Internals;
using Plugin.DeviceOrientation;
using Questionnaire.Core.Constants;
using Questionnaire.Core.Helpers;
using Questionnaire.Core.ViewModels.QuestionViewModels;
using Questionnaire.Core.Models;
using Questionnaire.Core.Pages.QuestionPages;
using Syncfusion.DataSource.Extensions;
using Questionnaire.Core.Validators;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {

    }
}
