using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Questionnaire.Core.ViewModels;
using Questionnaire.Resources;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Syncfusion.ListView.XForms;
using Syncfusion.ImageEditor.XForms;
using Syncfusion.XForms.ComboBox;
using Questionnaire.Core.Controls;
using Questionnaire.Core.ViewModels.Questionnaire;
using Questionnaire.Core.Models.Questions;
using Questionnaire.Core.Models;
using Questionnaire.Core.Services.Repositories;
using Questionnaire.Core.Models.Questionnaire;
using Questionnaire.Core.Business;
using Questionnaire.Core.Services.Infrastructure;
using System.Runtime.CompilerServices;
using SignaturePad.Forms;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
    }
}
