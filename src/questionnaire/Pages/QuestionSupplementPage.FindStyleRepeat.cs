/*
 * Looks up a Style by key, checking the page's own resources before the application-wide ones.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfImageEditor.XForms;
using Questionnaire.Core.ViewModels;
using Questionnaire.Core.Services;
using Questionnaire.Core.Models;
using Questionnaire.Core.Models.Database;
using Questionnaire.Core.DataAccessLayer;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionSupplementPage : BasePage<QuestionSupplementViewModel>
    {
        private Style FindStyle(string key)
        {
            // The page dictionary is checked first, so a page style overrides an application style
            // with the same key; an entry that is not a Style makes the cast throw.
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return (Style)value;
            }
            return (Style)Application.Current.Resources[key];
        }
    }
}
