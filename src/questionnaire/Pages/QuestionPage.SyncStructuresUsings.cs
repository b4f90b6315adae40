namespace Questionnaire.Core.Pages;

using Plugin.CurrentActivity;
using Models;
using Questionnaire.Core.Helpers;
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Questionnaire.Core.ViewModels;
using Syncfusion.SfImageEditor.XForms;
using SkiaSharp;
using SyncStructures;
using SignaturePad.Forms;
using Syncfusion.SfComboBox.XForms;
using Stream = System.IO.Stream;
using File = Xamarin.Forms.AbsoluteLayout;

public partial class QuestionPage : BasePage<QuestionViewModel>
{
}
