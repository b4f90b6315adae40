namespace Questionnaire.Core.Pages
{
    // The holder the template loaders of the other QuestionInteractivePage XAMLs name (root: the page; parentValues:
    // what encloses the template, the page among them). No built InitializeComponent names these loaders.
    public partial class QuestionInteractivePage
    {
        /// <summary>
        /// RadioAnswerItemTemplateLoader reads page resources, MainListView and the tap handler
        /// through root. Set root before it builds a cell, or the first resource lookup fails.
        /// </summary>
        class TemplateLoader
        {
            internal object[] parentValues;
            internal QuestionInteractivePage root;
        }

        sealed partial class HyperlinkItemTemplateLoader : TemplateLoader { }
        sealed partial class RadioAnswerItemTemplateLoader : TemplateLoader { }
        sealed partial class TextAnswerItemTemplateLoader : TemplateLoader { }
        sealed partial class EditorAnswerItemTemplateLoader : TemplateLoader { }
        sealed partial class FloatAnswerItemTemplateLoader : TemplateLoader { }
        sealed partial class GridQuestionItemTemplateLoader : TemplateLoader { }
        sealed partial class QuestionItemTemplate : TemplateLoader { }
    }
}
