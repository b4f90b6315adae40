using Questionnaire.Core.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.History;
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        #region Constants

        #endregion

        #region Constructors

        #endregion

        #region Properties

        #endregion

        #region Fields

        #endregion

        #region Methods


        #endregion

        #region Event Handling

        #endregion
    }
}
