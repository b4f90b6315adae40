using Xamarin.Forms;

namespace Questionnaire.Core.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public string Title { get; set; }

        public AboutViewModel()
        {
            Title = "About";
        }
    }
}
