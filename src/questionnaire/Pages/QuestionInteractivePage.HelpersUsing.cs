using System;
using Questionnaire.Core.ViewModels;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Questionnaire.Core.Helpers;
using Questionnaire.Core.ViewModels.QuestionnaireViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Fusion;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
    }
}
