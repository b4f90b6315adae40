/*
 * Builds a footer cell: a ViewCell with its own name scope, holding an empty Frame that requests
 * 400 units of height.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages {
    public partial class CustomDataTemplate : ResourceDictionary {
        private sealed partial class FooterTemplateLoader {
        internal object LoadDataTemplate () {
            var __rootview = new Frame ();
            var ViewCell = new ViewCell ();
            var nameScope = new NameScope ();
            // Each call creates a fresh scope, so cells built by this loader never share one.
            NameScope.SetNameScope (ViewCell, nameScope);
            __rootview.HeightRequest = 400;
            ViewCell.View = __rootview;
            return ViewCell;
        }
        }
    }
}
