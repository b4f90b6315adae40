/*
 * Code-behind for a XAML page typed on QuestionInteractiveViewModel through BasePage, with its
 * XAML compiled at build time.
 */
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
        public QuestionInteractivePage()
        {
            // Creates the controls declared in the XAML; they exist only after this call.
            InitializeComponent();
        }
    }
}
