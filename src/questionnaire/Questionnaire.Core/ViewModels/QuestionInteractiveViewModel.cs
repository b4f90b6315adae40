using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Questionnaire.Core.Models;
using Xamarin.Forms;

namespace Questionnaire.Core.ViewModels
{
    // The questions of a query shown with their answer controls in one list ("All Questions"). The page adds a
    // question's answer control when its label's tap (QuestionLabelCommand) expands it and removes it when it
    // collapses: IsExpanding and AnswerControl are those of the last question tapped. A section header's label shows or
    // hides its questions, its N/A button sets the section N/A, its edit button opens the section's name and N/A.
    public class QuestionInteractiveViewModel : QuestionViewModel
    {
        public QuestionInteractiveViewModel(CouchbaseContext session, BaseQuery<QuestionCellModel> query, bool hideNAQuestion)
            : base(session, query, hideNAQuestion)
        {
            QuestionList.CollectionChanged += (sender, e) =>
            {
                foreach (QuestionCellModel item in e.NewItems ?? new QuestionCellModel[0])
                {
                    item.PropertyChanged += Question_PropertyChanged;
                }
            };
        }

        public bool IsExpanding { get; private set; }

        public string AnswerControl { get; private set; }

        public ICommand SectionLabelCommand => new Command<QuestionCellModel>(item =>
        {
            foreach (var question in SectionQuestions(item))
            {
                question.IsSectionExpanded = !question.IsSectionExpanded;
            }
        });

        public ICommand ChangeSectionNACommand => new Command<QuestionCellModel>(item =>
        {
            bool isNA = !item.SectionNA;
            new SectionModel<SectionCellModel>(Model.UserSession).SaveNotApplicableValue(item.Qsi_Id, isNA);
            foreach (var question in SectionQuestions(item))
            {
                question.SectionNA = isNA;
            }
        });

        public ICommand EditSectionCommand => new Command<QuestionCellModel>(item =>
        {
            var sections = new SectionModel<SectionCellModel>(Model.UserSession);
            var edit = new SectionUpdateViewModel(Model.UserSession, sections.Get(item.Qsi_Id), false);
            edit.Saving += (sender, e) =>
            {
                sections.Save(e.Value);
                item.SectionHeader = e.Value.SectionNameAndSuffix;
            };
            RequestNavigation(edit, string.Empty);
        });

        // Here a question's failed and note buttons open the plain pickers: the chosen failed reasons and predefined
        // comments become the question's, as the supplement's lists make them.
        public new ICommand GotoFailedReasonCommand => new Command<QuestionCellModel>(item =>
        {
            var query = new FailedReasonListQuery<FailedReasonListCellModel>(Model.UserSession, QuestionQuery.Qqi_Id);
            var picker = new FailedReasonListViewModel(Model.UserSession, query, item.Qq_Id, item.FailedReasons);
            picker.Selected += (sender, e) => item.FailedReasons = e.Value;
            RequestNavigation(picker);
        });

        public new ICommand GotoNotesCommand => new Command<QuestionCellModel>(item =>
        {
            var picker = new LookupCommentViewModel(Model.UserSession, new LookupCommentQuery<LookupCommentCellModel>(Model.UserSession, QuestionQuery.Qqi_Id), item.Qq_Id);
            picker.Selected += (sender, e) =>
            {
                item.CommentText = e.Value;
                item.UpdateData();
            };
            RequestNavigation(picker);
        });

        System.Collections.Generic.IEnumerable<QuestionCellModel> SectionQuestions(QuestionCellModel item)
        {
            return QuestionList.Where(x => x.Qsi_Id == item.Qsi_Id).ToList();
        }

        void Question_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(QuestionCellModel.IsExpanded))
            {
                IsExpanding = ((QuestionCellModel)sender).IsExpanded;
                AnswerControl = ((QuestionCellModel)sender).AnswerControl;
            }
        }
    }
}
