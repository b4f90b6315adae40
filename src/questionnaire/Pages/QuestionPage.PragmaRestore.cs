using Xamarin.Forms.Xaml;
using Questionnaire.Core.ViewModels;
using Questionnaire.Core.Models;
using QuestionnaireCore.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Questionnaire.Core.Classes;
using Xamarin.Forms;
using Questionnaire.Core.Classes.Constants;
using Syncfusion.SfComboBox.XForms;
using Syncfusion.SfPicker.XForms;
using SignaturePad.Forms;
using Syncfusion.XForms.PopupLayout;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Questionnaire.Interface;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {


#pragma warning restore RCS1102, IDE0044
    }
}
