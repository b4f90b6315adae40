namespace Questionnaire.Core.Pages {
    
    
    /// <summary>
    ///CustomDataTemplate.
    ///</summary>
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("/Users/devuser/IxledexWorkspace/IxledexInspectionAppGen3/questionnaire/Pages/CustomDataTemplate.xaml")]
    public partial class CustomDataTemplate : global::Xamarin.Forms.ResourceDictionary {
    }
}
