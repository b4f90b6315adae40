/*
 * Ties the embedded XAML resource to SubmitPage, then builds the page from that markup and caches
 * its named list view.
 */
[assembly: global::Xamarin.Forms.Xaml.XamlResourceIdAttribute("Questionnaire.Core.Pages.SubmitPage.xaml", "Pages/SubmitPage.xaml", typeof(global::Questionnaire.Core.Pages.SubmitPage))]

namespace Questionnaire.Core.Pages {
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages/SubmitPage.xaml")]
    public partial class SubmitPage : BasePage<Questionnaire.Core.ViewModels.SubmitViewModel> {
        
        /// <summary>
        /// Holds the list view that InitializeComponent looks up by name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Syncfusion.ListView.XForms.SfListView MainListView;
        
        /// <summary>
        /// The lookup must follow LoadFromXaml, because the named element is only registered once
        /// the markup is loaded.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generated code.")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(SubmitPage));
            MainListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.ListView.XForms.SfListView>(this, "MainListView");
        }
    }
}
