/*
 * Loads the page from its compiled XAML and gives it a private lookup that resolves a resource key
 * from the page's own resources, then from the application's.
 */
using Xamarin.Forms;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Questionnaire.Core.Behaviors;
using Syncfusion.XForms.ProgressBar;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Converters;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
        public SubmitPage()
        {
			InitializeComponent();
			
		}

        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // Reached when the page has no resources or lacks the key; if neither dictionary holds
            // it, null is returned.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
