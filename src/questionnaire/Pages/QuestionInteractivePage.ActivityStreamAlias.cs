using Plugin.Media;
using Plugin.Media.Abstractions;
using Questionnaire.Core.Controls;
using Questionnaire.Core.Interfaces;
using Questionnaire.Core.Models.Enums;
using Questionnaire.Core.Pages;
using Questionnaire.Core.Models.Domain;
using Questionnaire.Core.Services;
using Questionnaire.Core.Almetix;
using Questionnaire.Core.ViewModels;
using Syncfusion.SfListView.XForms;
using Xamarin.Forms;

using Plugin.MetaMedia;
using Plugin.MetaMedia.Enums;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.DataModel;
using Questionnaire.Core.Tools;
using SkiaSharp;
using ActivityStreamRequest = Questionnaire.Core.Tools.ActivityStreamRequest;

using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
	public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
	{
    }
}
