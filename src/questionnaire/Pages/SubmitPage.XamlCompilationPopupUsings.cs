using Questionnaire.Core.Helpers;
using Questionnaire.Core.Models;
using Questionnaire.Core.Models.Types;
using Questionnaire.Core.ViewModels;
using System.Runtime.InteropServices.ComTypes;
using Syncfusion.SfPopupLayout.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
       
    }
}
