using Syncfusion.XForms.ListView;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomDataTemplate : ResourceDictionary
	{
	}
}
