#pragma warning disable CS0108
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    [global::Xamarin.Forms.Xaml.XamlFilePath("CustomDataTemplate.xaml")]
    public partial class CustomDataTemplate : global::Xamarin.Forms.ResourceDictionary
    {
    }
}
