namespace Questionnaire.Core.Pages
{
    // The holder the template loaders of the other QuestionInteractivePage XAMLs name (root: the page; parentValues:
    // what encloses the template, the page among them). No built InitializeComponent names these loaders.
    public partial class QuestionInteractivePage
    {
        class TemplateLoader
        {
            internal object[] parentValues;
            internal QuestionInteractivePage root;
        }

        sealed partial class jo : TemplateLoader { }
        sealed partial class jt : TemplateLoader { }
        sealed partial class jv : TemplateLoader { }
        sealed partial class jw : TemplateLoader { }
        sealed partial class jx : TemplateLoader { }
        sealed partial class jr : TemplateLoader { }
        sealed partial class QuestionItemTemplate : TemplateLoader { }
    }
}
