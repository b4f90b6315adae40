/*
 * Defines the submit page, compiled from XAML and built on BasePage typed with SubmitViewModel.
 */
using Questionnaire.Core.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
		public SubmitPage()
        {
			// Builds the controls declared in the page's XAML markup.
			InitializeComponent();
		}
    }
}
