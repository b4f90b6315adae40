namespace Questionnaire.Core.Pages
{
    using Questionnaire.Core.ViewModels;

    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        private sealed class ParentValuesState
        {
            internal object[] parentValues;
            internal QuestionPage root;
        }
    }
}
