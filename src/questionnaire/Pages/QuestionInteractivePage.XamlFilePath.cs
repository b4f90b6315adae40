#nullable disable
#pragma warning disable CS0108
#pragma warning disable CS8669

namespace Questionnaire.Core.Pages;

[global::Xamarin.Forms.Xaml.XamlFilePath("Pages/QuestionInteractivePage.xaml")]
public partial class QuestionInteractivePage : BasePage<Questionnaire.Core.ViewModels.QuestionInteractiveViewModel>
{
}
