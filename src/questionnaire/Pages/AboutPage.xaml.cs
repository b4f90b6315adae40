/*
 * Code-behind for a XAML-defined content page whose constructor only builds the UI from markup
 * compiled at build time.
 */
using Questionnaire.Core.Merlin;
using Questionnaire.Core.ViewModels;
using SignaturePad.Forms;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.SfPicker.XForms;
using Syncfusion.SfProgressBar.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AboutPage : ContentPage
	{
		public AboutPage()
		{
			// Creates the page's elements from the XAML, so any added code using them must follow
			// this call.
			InitializeComponent();
		}
	}
}
