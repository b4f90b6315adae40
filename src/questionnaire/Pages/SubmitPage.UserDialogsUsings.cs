using Acr.UserDialogs;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
	public partial class SubmitPage : BasePage<SubmitViewModel>
	{
		
	}
}
