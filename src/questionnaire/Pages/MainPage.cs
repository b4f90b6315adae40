using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    // The app's root page: the navigation stack, starting at the inspection list.
    public class MainPage : NavigationPage
    {
        public MainPage()
            : base(new ProjectPage())
        {
        }
    }
}
