/*
 * Adds two internal fields to the nested QuestionItemTemplate class: an object array and a
 * QuestionPage reference.
 */
namespace Questionnaire.Core.Pages
{
    using Questionnaire.Core.ViewModels;

    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        private sealed partial class QuestionItemTemplate
        {
            internal object[] parentValues;
            internal QuestionPage root;
        }
    }
}
