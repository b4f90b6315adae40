/*
 * Nests a private holder pairing an object array with a SubmitPage reference.
 */
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
        private class SubmitContext
        {
            internal object[] parentValues;
            internal SubmitPage root;
        }
    }
}
