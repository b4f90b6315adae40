/*
 * Gives the compiled-XAML question page, based on BasePage of QuestionViewModel, a constructor
 * that builds its markup.
 */
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms.Internals;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        public QuestionPage()
        {
            // Named XAML elements stay null until this call loads the compiled markup.
            InitializeComponent ();
        }
    }
}
