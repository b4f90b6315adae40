/*
 * Holds part of a loader class nested in QuestionPage, keeping an array of values and a reference
 * to a page instance that other code in the assembly fills in.
 */
using Questionnaire.Core.Bindings;
using Questionnaire.Core.Fragments;
using Questionnaire.Core.Inspections;
using Questionnaire.Core.Models;
using Questionnaire.Core.Services;
using Questionnaire.Core.Utilities;
using Questionnaire.Core.ViewModels;
using Syncfusion.SfComboBox.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Android.Views.InputMethods;
using Android.Content;
using Android.Views;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        private sealed partial class FloatEntryTemplateLoader
        {
            /// <summary>
            /// Assigns nothing, so parentValues and root stay null until set from outside.
            /// </summary>
            public FloatEntryTemplateLoader()
            {
            }

            internal object[] parentValues;
            /// <summary>
            /// A nested C# class gets no implicit link to an outer instance, so the page it works
            /// with must be stored here.
            /// </summary>
            internal QuestionPage root;
        }
    }
}
