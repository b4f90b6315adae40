/*
 * Code-behind for the section grid page: the constructor builds the page from its XAML markup, and
 * DoSection opens a new detail page for a chosen section.
 */
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Models;
using Questionnaire.Core.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    public partial class GridSectionListPage : BasePage<SectionListViewModel>
    {
        async Task DoSection(SectionModel section)
        {
            // A new detail page is built on each call and pushed with the chosen section passed in
            // alongside it.
            await Navigation.PushAsync(new SectionDetailPage(), section);


        }


        public GridSectionListPage()
        {
            
            // This builds the page from its XAML, so any named elements from the markup exist only
            // after this call.
            InitializeComponent();
           
        }
    }
}
