/*
 * Part of the question page: the constructor builds the layout declared in its compiled XAML, and
 * the group value change hook is overridden with an empty body.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [SingleInstancePage(isAlwaysNew: false)]
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        public QuestionPage()
        {
            // Builds the controls declared in the page's XAML, so code that touches those named
            // controls must run after this call.
            InitializeComponent();
        }

        public async override void OnGroupValueChange(PropertyChangedEventArgs e, object[] parentValues, QuestionnaireRecord questionnaire)
        {
        }
    }
}
