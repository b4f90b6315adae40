namespace Questionnaire.Core.Pages
{
    using Questionnaire.Core.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlFilePath("Pages/SubmitPage.xaml")]
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
    }
}
