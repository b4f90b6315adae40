/*
 * Code-behind for a StackLayout whose child views are declared in its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionOptions : StackLayout
    {
        public QuestionOptions()
        {
            // Without this call the XAML-declared children are never created.
            InitializeComponent();
        }
    }
}
