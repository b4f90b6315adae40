using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages {
    public partial class CustomDataTemplate : global::Xamarin.Forms.ResourceDictionary {
    }
}
