using Xamarin.Forms;

namespace Questionnaire.Core.CustomControls
{
    // The question list that PhotoButtons and QuestionIcons get as their parent list; a plain ListView.
    public class ExtendedListView : ListView
    {
    }
}
