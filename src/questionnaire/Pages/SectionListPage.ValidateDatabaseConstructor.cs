/*
 * Builds the section list page from its compiled XAML, then calls ValidateDatabase once for each
 * page constructed.
 */
using Couchbase.Lite;
using Questionnaire.Core.Controllers;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Helper;
using Questionnaire.Core.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SectionListPage : BasePage<SectionListViewModel>
    {
        public SectionListPage()
        {
            InitializeComponent();

            // Placed after InitializeComponent so the XAML-created controls already exist when
            // ValidateDatabase runs.
            ValidateDatabase();
        }
    }
}
