/*
 * Maps each question's AnswerControl string to one of the DataTemplate properties below and
 * returns it. Several strings share a template: Dropdown and DropdownWithOther, the three
 * DynamicExpr kinds, Pdf and CanvasToPdf, and Label and Text.
 */
using Questionnaire.Core.Models;
using Xamarin.Forms;

namespace Questionnaire.Core.CustomControls
{
    // Picks a question's cell by its answerControl, from the templates the page hands it (QuestionInteractivePage.xaml
    // sets one property per kind; QuestionPage takes them from CustomDataTemplate). The grid kinds (Checkbox, GridLabel,
    // GridRadio, GridComment) have a cell of their own only on the question page.
    public class QuestionInteractiveTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Every property is null until the page assigns it, and OnSelectTemplate returns it
        /// unchecked. A kind whose property the page leaves unset therefore gets a null template,
        /// just as an unknown kind does.
        /// </summary>
        public DataTemplate RadioControl { get; set; }
        public DataTemplate DropdownControl { get; set; }
        public DataTemplate MultiSelectControl { get; set; }
        public DataTemplate TextboxControl { get; set; }
        public DataTemplate EditorControl { get; set; }
        public DataTemplate FloatControl { get; set; }
        public DataTemplate NumberControl { get; set; }
        public DataTemplate FormulaControl { get; set; }
        public DataTemplate DynamicExpressionControl { get; set; }
        public DataTemplate UserDefinedControl { get; set; }
        public DataTemplate ImageControl { get; set; }
        public DataTemplate PdfControl { get; set; }
        public DataTemplate LabelControl { get; set; }
        public DataTemplate CanvasControl { get; set; }
        public DataTemplate GridControl { get; set; }
        public DataTemplate HyperlinkControl { get; set; }
        public DataTemplate RangeTextControl { get; set; }
        public DataTemplate TimestampControl { get; set; }
        public DataTemplate CanvasViewControl { get; set; }
        public DataTemplate SignatureControl { get; set; }
        public DataTemplate GridQuestionControl { get; set; }

        /// <summary>
        /// The item is cast to QuestionCellModel, so binding any other item type throws
        /// InvalidCastException. Matching is exact and case-sensitive, so "radio" or "Radio " falls
        /// through to the default.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            switch (((QuestionCellModel)item).AnswerControl)
            {
                case "Radio":
                    return RadioControl;
                case "Dropdown":
                case "DropdownWithOther":
                    return DropdownControl;
                case "Multi-Select":
                    return MultiSelectControl;
                case "Textbox":
                    return TextboxControl;
                case "Editor":
                    return EditorControl;
                case "Float":
                    return FloatControl;
                case "Number":
                    return NumberControl;
                case "Formula":
                    return FormulaControl;
                case "DynamicExpr-Bool":
                case "DynamicExpr-Text":
                case "DynamicExpr-Lookup":
                    return DynamicExpressionControl;
                case "UserDefined":
                    return UserDefinedControl;
                case "Image":
                    return ImageControl;
                case "Pdf":
                case "CanvasToPdf":
                    return PdfControl;
                case "Canvas":
                    return CanvasControl;
                // Grid and Tension-Grid go to different templates: a plain Grid gets GridControl,
                // while Tension-Grid gets CanvasViewControl. A change to the grid cell therefore
                // does not reach tension grids.
                case "Grid":
                    return GridControl;
                case "Tension-Grid":
                    return CanvasViewControl;
                case "Hyperlink":
                    return HyperlinkControl;
                case "Range-Text":
                    return RangeTextControl;
                case "Timestamp":
                    return TimestampControl;
                case "Signature":
                    return SignatureControl;
                case "Label":
                case "Text":
                    return LabelControl;
                case "Checkbox":
                case "GridLabel":
                case "GridRadio":
                case "GridComment":
                    return GridQuestionControl;
                // A string not listed above, and a null AnswerControl (which matches no case),
                // both end here and get no template.
                default:
                    return null;
            }
        }
    }
}
