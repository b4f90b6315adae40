/*
 * Constructs the submit page by loading its compiled XAML first, then building its template.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.Behaviors;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmitPage : BasePage<ViewModels.SubmitViewModel>
    {
        public SubmitPage()
        {
            InitializeComponent();
            // Called after InitializeComponent, so the XAML-defined elements already exist.
            CreateTemplate();
        }
    }
}
