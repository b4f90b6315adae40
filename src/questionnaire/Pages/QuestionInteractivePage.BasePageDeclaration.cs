using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
	public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
	{
	}
}
