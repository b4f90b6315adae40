using Questionnaire.Core.Models;

namespace Questionnaire.Core.ViewModels
{
    // The questions of a query shown with their answer controls in one list ("All Questions").
    public class QuestionInteractiveViewModel : QuestionViewModel
    {
        public QuestionInteractiveViewModel(CouchbaseContext session, BaseQuery<QuestionCellModel> query, bool hideNAQuestion)
            : base(session, query, hideNAQuestion)
        {
        }
    }
}
