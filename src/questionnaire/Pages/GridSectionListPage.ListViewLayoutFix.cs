/*
 * Builds the page from its XAML and, on every appearance, runs the base appearing logic and then
 * FixListViewLayoutOnAppearing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.ComboBox;
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.Converters;

namespace Questionnaire.Core.Pages
{
    [Xamarin.Forms.Xaml.XamlFilePath("Pages/GridSectionListPage.xaml")]
    public partial class GridSectionListPage : BasePage<ViewModels.SectionListViewModel>
    {
        public GridSectionListPage()
        {
            // Creates the XAML-declared elements, so it must run before any code uses them.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Runs first, so the base class's appearing work finishes before the layout call.
            base.OnAppearing();

            FixListViewLayoutOnAppearing();
        }
    }
}
