/*
 * Looks up a resource by key for the question page, trying the page's own resources first and then
 * the application-wide resources.
 */
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        private T GetResource<T>(string key)
        {
            // A page-level entry takes precedence over an application entry with the same key.
            if (Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }

    }
}
