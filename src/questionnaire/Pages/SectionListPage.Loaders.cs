using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Questionnaire.Core.Pages
{
    // The section cell SectionListPage.xaml names: the view of the page's SectionItemTemplate.
    public class SectionRenderer : ContentView
    {
        public SectionRenderer()
        {
            Content = SectionListPage.CreateSectionItem();
        }
    }

    // The swipe templates the XAML names and leaves empty, joined to the page's loaders: left is the N/A button
    // (LoadDataTemplate), right is RightSwipeTemplateLoader (Edit, Q/A), which finds the page's elements through parentValues.
    public partial class SectionListPage
    {
        internal static View CreateSectionItem() => (View)new SectionItemTemplate().LoadDataTemplate();

        /// <summary>
        /// This must run after the XAML has set both swipe templates, because a null template
        /// throws on the cast.
        /// </summary>
        void JoinSwipeTemplates()
        {
            ((IDataTemplate)LeftSwipeTemplate).LoadTemplate = LoadDataTemplate;
            // The array order sets lookup priority: the template first, then the list, then the
            // page.
            var rightLoader = new RightSwipeTemplateLoader { parentValues = new object[] { RightSwipeTemplate, MainListView, this } };
            ((IDataTemplate)RightSwipeTemplate).LoadTemplate = rightLoader.LoadDataTemplate;
        }

        sealed partial class RightSwipeTemplateLoader
        {
            internal object[] parentValues;
        }
    }
}
