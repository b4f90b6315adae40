using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    // The list shows the view model's questions, each in the cell of LoadDataTemplate (section header with its
    // commands, question with its N/A, failed, note and photo buttons; its converters come from Converters.xaml, its
    // styles from the app); tapping a question adds or removes its answer control (TapGestureRecognizer_Tapped).
    public partial class QuestionInteractivePage
    {
        void ShowQuestions()
        {
            Resources.MergedDictionaries.Add(new Converters());
            MainListView.ItemTemplate = new DataTemplate(LoadDataTemplate);
            MainListView.SetBinding(SfListView.ItemsSourceProperty, "QuestionList");
        }
    }
}
