/*
 * A resource dictionary compiled from XAML at build time, whose constructor loads the entries
 * declared in its markup.
 */
using Questionnaire.Core.Controls;
using Questionnaire.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomDataTemplate : ResourceDictionary
    {
        public CustomDataTemplate()
        {
            // Without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
