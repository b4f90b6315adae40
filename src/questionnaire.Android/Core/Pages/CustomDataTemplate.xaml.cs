using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class CustomDataTemplate : ResourceDictionary
    {

        public CustomDataTemplate()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var labelLoader = new LabelControlTemplateLoader { root = this };
            var labelTemplate = new DataTemplate(labelLoader.LoadDataTemplate);
            labelLoader.parentValues = new object[] { labelTemplate, this };
            Add("LabelControl", labelTemplate);

            var hyperlinkLoader = new HyperlinkControlTemplateLoader { root = this };
            var hyperlinkTemplate = new DataTemplate(hyperlinkLoader.LoadDataTemplate);
            hyperlinkLoader.parentValues = new object[] { hyperlinkTemplate, this };
            Add("HyperlinkControl", hyperlinkTemplate);

            var canvasLoader = new CanvasControlTemplateLoader { root = this };
            var canvasTemplate = new DataTemplate(canvasLoader.LoadDataTemplate);
            canvasLoader.parentValues = new object[] { canvasTemplate, this };
            Add("CanvasControl", canvasTemplate);

            var canvasViewLoader = new CanvasViewControlTemplateLoader { root = this };
            var canvasViewTemplate = new DataTemplate(canvasViewLoader.LoadDataTemplate);
            canvasViewLoader.parentValues = new object[] { canvasViewTemplate, this };
            Add("CanvasViewControl", canvasViewTemplate);

            var gridLoader = new GridControlTemplateLoader { root = this };
            var gridTemplate = new DataTemplate(gridLoader.LoadDataTemplate);
            gridLoader.parentValues = new object[] { gridTemplate, this };
            Add("GridControl", gridTemplate);

            var pdfLoader = new PdfControlTemplateLoader { root = this };
            var pdfTemplate = new DataTemplate(pdfLoader.LoadDataTemplate);
            pdfLoader.parentValues = new object[] { pdfTemplate, this };
            Add("PdfControl", pdfTemplate);

            var radioLoader = new RadioControlTemplateLoader { root = this };
            var radioTemplate = new DataTemplate(radioLoader.LoadDataTemplate);
            radioLoader.parentValues = new object[] { radioTemplate, this };
            Add("RadioControl", radioTemplate);

            var dropdownLoader = new DropdownControlTemplateLoader { root = this };
            var dropdownTemplate = new DataTemplate(dropdownLoader.LoadDataTemplate);
            dropdownLoader.parentValues = new object[] { dropdownTemplate, this };
            Add("DropdownControl", dropdownTemplate);

            var textboxLoader = new TextboxControlTemplateLoader { root = this };
            var textboxTemplate = new DataTemplate(textboxLoader.LoadDataTemplate);
            textboxLoader.parentValues = new object[] { textboxTemplate, this };
            Add("TextboxControl", textboxTemplate);

            var editorLoader = new EditorControlTemplateLoader { root = this };
            var editorTemplate = new DataTemplate(editorLoader.LoadDataTemplate);
            editorLoader.parentValues = new object[] { editorTemplate, this };
            Add("EditorControl", editorTemplate);

            var floatLoader = new FloatControlTemplateLoader { root = this };
            var floatTemplate = new DataTemplate(floatLoader.LoadDataTemplate);
            floatLoader.parentValues = new object[] { floatTemplate, this };
            Add("FloatControl", floatTemplate);

            var numberLoader = new NumberControlTemplateLoader { root = this };
            var numberTemplate = new DataTemplate(numberLoader.LoadDataTemplate);
            numberLoader.parentValues = new object[] { numberTemplate, this };
            Add("NumberControl", numberTemplate);

            var formulaLoader = new FormulaControlTemplateLoader { root = this };
            var formulaTemplate = new DataTemplate(formulaLoader.LoadDataTemplate);
            formulaLoader.parentValues = new object[] { formulaTemplate, this };
            Add("FormulaControl", formulaTemplate);

            var dynamicExpressionLoader = new DynamicExpressionControlTemplateLoader { root = this };
            var dynamicExpressionTemplate = new DataTemplate(dynamicExpressionLoader.LoadDataTemplate);
            dynamicExpressionLoader.parentValues = new object[] { dynamicExpressionTemplate, this };
            Add("DynamicExpressionControl", dynamicExpressionTemplate);

            var userDefinedLoader = new UserDefinedControlTemplateLoader { root = this };
            var userDefinedTemplate = new DataTemplate(userDefinedLoader.LoadDataTemplate);
            userDefinedLoader.parentValues = new object[] { userDefinedTemplate, this };
            Add("UserDefinedControl", userDefinedTemplate);

            var imageLoader = new ImageControlTemplateLoader { root = this };
            var imageTemplate = new DataTemplate(imageLoader.LoadDataTemplate);
            imageLoader.parentValues = new object[] { imageTemplate, this };
            Add("ImageControl", imageTemplate);

            var rangeTextLoader = new RangeTextControlTemplateLoader { root = this };
            var rangeTextTemplate = new DataTemplate(rangeTextLoader.LoadDataTemplate);
            rangeTextLoader.parentValues = new object[] { rangeTextTemplate, this };
            Add("RangeTextControl", rangeTextTemplate);

            var timestampLoader = new TimestampControlTemplateLoader { root = this };
            var timestampTemplate = new DataTemplate(timestampLoader.LoadDataTemplate);
            timestampLoader.parentValues = new object[] { timestampTemplate, this };
            Add("TimestampControl", timestampTemplate);

            var footerLoader = new FooterTemplateLoader { root = this };
            var footerTemplate = new DataTemplate(footerLoader.LoadDataTemplate);
            footerLoader.parentValues = new object[] { footerTemplate, this };
            Add("Footer", footerTemplate);
        }

        private sealed partial class LabelControlTemplateLoader
        {
            internal object[] parentValues;
            internal CustomDataTemplate root;
        }

    }
}
