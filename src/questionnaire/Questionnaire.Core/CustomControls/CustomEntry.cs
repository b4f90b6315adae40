using Xamarin.Forms;

namespace Questionnaire.Core.CustomControls
{
    // The answer entry of the question cells; a plain Entry (the Android head may render it differently).
    public class CustomEntry : Entry
    {
    }
}
