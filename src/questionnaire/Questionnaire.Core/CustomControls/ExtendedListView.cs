using Xamarin.Forms;

namespace Questionnaire.Core.CustomControls
{
    // The list that PhotoButtons and QuestionIcons take as their parent list (missing from the project, plainest
    // form): their buttons bind to the commands of its BindingContext.
    public class ExtendedListView : ListView
    {
    }
}
