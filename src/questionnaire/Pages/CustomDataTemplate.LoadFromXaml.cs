/*
 * Builds a Xamarin.Forms resource dictionary whose entries are filled from the XAML markup paired
 * with this class.
 */
using Questionnaire.Models.Views;

namespace Questionnaire.Core.Pages {
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute ("/Users/developer/Workspace/InspectionApp/questionnaire/Pages/CustomDataTemplate.xaml")]
    public class CustomDataTemplate : global::Xamarin.Forms.ResourceDictionary {
        
        public CustomDataTemplate () {
            // The dictionary stays empty until this call parses that markup into it.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(CustomDataTemplate));
        }
    }
}
