using Questionnaire.Core.CustomControls;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    // The list shows the view model's questions, each with the CustomDataTemplate cell of its answerControl (with the
    // converters of Converters.xaml and the app's styles, which some cells index on the dictionary itself); the XAML's
    // own cell (question, canvas button, required icon) is the Canvas cell.
    public partial class QuestionPage
    {
        void ShowQuestions()
        {
            var cells = new CustomDataTemplate { new Converters(), Application.Current.Resources };
            Resources.MergedDictionaries.Add(cells);
            MainListView.ItemTemplate = new QuestionInteractiveTemplateSelector
            {
                LabelControl = (DataTemplate)cells["LabelControl"],
                HyperlinkControl = (DataTemplate)cells["HyperlinkControl"],
                CanvasControl = MainListView.ItemTemplate,
                CanvasViewControl = (DataTemplate)cells["CanvasViewControl"],
                GridControl = (DataTemplate)cells["GridControl"],
                PdfControl = (DataTemplate)cells["PdfControl"],
                RadioControl = (DataTemplate)cells["RadioControl"],
                DropdownControl = (DataTemplate)cells["DropdownControl"],
                TextboxControl = (DataTemplate)cells["TextboxControl"],
                EditorControl = (DataTemplate)cells["EditorControl"],
                FloatControl = (DataTemplate)cells["FloatControl"],
                NumberControl = (DataTemplate)cells["NumberControl"],
                FormulaControl = (DataTemplate)cells["FormulaControl"],
                DynamicExpressionControl = (DataTemplate)cells["DynamicExpressionControl"],
                UserDefinedControl = (DataTemplate)cells["UserDefinedControl"],
                ImageControl = (DataTemplate)cells["ImageControl"],
                RangeTextControl = (DataTemplate)cells["RangeTextControl"],
                TimestampControl = (DataTemplate)cells["TimestampControl"],
            };
            MainListView.SetBinding(SfListView.ItemsSourceProperty, "QuestionList");
        }
    }
}
