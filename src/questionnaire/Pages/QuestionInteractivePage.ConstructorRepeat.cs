/*
 * Creates the interactive question page, typed by BasePage to its view model, from compiled XAML.
 */
namespace Questionnaire.Core.Pages
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionInteractivePage : BasePage<ViewModels.QuestionInteractiveViewModel>
    {
        public QuestionInteractivePage()
        {
            // Builds the XAML-declared elements, whose named fields stay null until this call.
            this.InitializeComponent();
        }
    }
}
