using System.Linq;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    // The loaders InitializeComponent names, joined to the answer cells of the other CustomDataTemplate pieces (renamed
    // there); Label and DynamicExpression show the same read-only text cell (ReadOnlyTextTemplateLoader), Canvas and Dropdown are built by
    // this dictionary's own CreateQuestionViewCell and LoadDataTemplate.
    public partial class CustomDataTemplate
    {
        // parentValues: what encloses the template, then the page on top, whose name scope holds the MainListView
        // that the cells' x:Reference bindings name (this dictionary is merged into that page's resources).
        class Loader
        {
            object[] _parentValues;
            internal CustomDataTemplate root;

            internal object[] parentValues
            {
                // The getter adds whatever page is current at the moment of the read, while the
                // setter stores the list without it. Each read returns a new array.
                get => _parentValues.Append(CurrentPage()).ToArray();
                set => _parentValues = value;
            }
        }

        static Page CurrentPage()
        {
            // Only a NavigationPage is looked into; any other main page is returned as it is.
            // Application.Current must be set when this runs.
            var main = Application.Current.MainPage;
            return (main as NavigationPage)?.CurrentPage ?? main;
        }

        sealed partial class LabelControlTemplateLoader
        {
            /// <summary>
            /// Hands its whole chain, page included, to the read-only loader.
            /// </summary>
            internal object LoadDataTemplate() => new ReadOnlyTextTemplateLoader { parentValues = parentValues }.LoadDataTemplate();
        }

        sealed class DynamicExpressionControlTemplateLoader : Loader
        {
            internal object LoadDataTemplate() => new ReadOnlyTextTemplateLoader { parentValues = parentValues }.LoadDataTemplate();
        }

        sealed class CanvasControlTemplateLoader : Loader
        {
            /// <summary>
            /// root must be set before this runs, because the cell comes from the dictionary
            /// itself.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateQuestionViewCell();
        }

        sealed class DropdownControlTemplateLoader : Loader
        {
            /// <summary>
            /// root's LoadDataTemplate must return a DataTemplate; CreateContent builds a fresh
            /// cell from it on each call.
            /// </summary>
            internal object LoadDataTemplate() => ((DataTemplate)root.LoadDataTemplate()).CreateContent();
        }

        sealed partial class ReadOnlyTextTemplateLoader : Loader { }
        sealed partial class HyperlinkControlTemplateLoader : Loader { }
        sealed partial class TextboxControlTemplateLoader : Loader { }
        sealed partial class EditorControlTemplateLoader : Loader { }
        sealed partial class FloatControlTemplateLoader : Loader { }
        sealed partial class NumberControlTemplateLoader : Loader { }
        sealed partial class FormulaControlTemplateLoader : Loader { }
        sealed partial class UserDefinedControlTemplateLoader : Loader { }
        sealed partial class RangeTextControlTemplateLoader : Loader { }
        sealed partial class TimestampControlTemplateLoader : Loader { }
        sealed partial class RadioControlTemplateLoader : Loader { }
        sealed partial class CanvasViewControlTemplateLoader : Loader { }
        sealed partial class PdfControlTemplateLoader : Loader { }
        sealed partial class ImageControlTemplateLoader : Loader { }
        sealed partial class GridControlTemplateLoader : Loader { }
        sealed partial class FooterTemplateLoader : Loader { }
        sealed partial class MeasurementQuestionTemplate : Loader { }
    }
}
