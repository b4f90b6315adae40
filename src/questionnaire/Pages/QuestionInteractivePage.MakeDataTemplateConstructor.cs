/*
 * Builds the page's compiled XAML layout, then builds its data template, in that order.
 */
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
        public QuestionInteractivePage()
        {
            InitializeComponent();

            // Runs after InitializeComponent, so any elements declared in the XAML already exist
            // when the template is built.
            MakeDataTemplate();
        }
    }
}
