using Acr.UserDialogs;
using Couchbase.Lite;
using Plugin.Media.Abstractions;
using Questionnaire.Core.Database.Flow;
using Questionnaire.Core.Database.Model;
using Questionnaire.Core.Database.Query;
using Questionnaire.Core.Enums;
using Questionnaire.Core.Questionaire.Components;
using Questionnaire.Core.Questionaire.Components.ActionsComponent;
using Questionnaire.Core.Questionaire.Manager;
using Questionnaire.Core.ServicesInterface;
using Questionnaire.Core.ViewModels;
using Questionnaire.Services;
using SkiaSharp;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
    }
}
