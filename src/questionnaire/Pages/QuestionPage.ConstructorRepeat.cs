/*
 * Constructs the question page, typed by its base to QuestionViewModel, and initializes its
 * components.
 */
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages {
	public partial class QuestionPage : BasePage<QuestionViewModel> {
		public QuestionPage() {
			InitializeComponent();
		}
	}
}
