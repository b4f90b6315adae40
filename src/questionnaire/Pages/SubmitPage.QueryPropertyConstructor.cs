/*
 * Lets Shell navigation fill six page properties from query parameters of the same names, then
 * loads the XAML layout and gives the list its item template.
 */
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [QueryProperty(nameof(QuestionnaireId), nameof(QuestionnaireId))]
    [QueryProperty(nameof(ProjectID), nameof(ProjectID))]
    [QueryProperty(nameof(LocalQuestionnaireId), nameof(LocalQuestionnaireId))]
    [QueryProperty(nameof(CanContinue), nameof(CanContinue))]
    [QueryProperty(nameof(ParentType), nameof(ParentType))]
    [QueryProperty(nameof(ParentId), nameof(ParentId))]
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
        #region Constructors

        public SubmitPage()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which is what assigns the MainListView field
            // from the XAML.
            MainListView.ItemTemplate = CreateItemTemplate();
        }

        #endregion
    }
}
