/*
 * Gives the nested template loader two internal fields: an object array and a QuestionPage
 * reference.
 */
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
public partial class QuestionPage : BasePage<QuestionViewModel>
{
    private sealed partial class TimestampEntryTemplateLoader
    {
        internal object[] parentValues;
        internal QuestionPage root;
    }
}
}
