using Xamarin.Forms;

namespace Questionnaire.Core.CustomControls
{
    // A row of buttons under the search box and the photo list; children are laid out side by side.
    public class WrapLayout : StackLayout
    {
        public WrapLayout()
        {
            Orientation = StackOrientation.Horizontal;
        }
    }
}
