using Questionnaire.Core.Behaviors;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
	public partial class SubmitPage : BasePage<SubmitViewModel>
	{
		public SubmitPage()
		{
			InitializeComponent();
		}
	}
}
