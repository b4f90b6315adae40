/*
 * Builds the page's components on construction and looks up resources by key, checking the page's
 * own dictionary before the application's.
 */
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

		private object FindStaticResource(string key)
		{
			// A page-level entry overrides an application entry with the same key.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
