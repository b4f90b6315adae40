using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Framework;
using Questionnaire.Core.ViewModels;
using Questionnaire.Core.Behaviors;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    /// <summary>
    ///     Question page
    /// </summary>
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        #region Constructors

        /// <summary>
        ///     Initializes the question page.
        /// </summary>
        public QuestionPage()
        {
            // Loads the page's XAML markup and assigns its named elements, which stay null until
            // this call returns.
            InitializeComponent();
        } // QuestionPage()

        #endregion
    } // class QuestionPage
} // namespace
