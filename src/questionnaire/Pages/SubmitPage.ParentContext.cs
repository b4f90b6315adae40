/*
 * Nests a private holder in SubmitPage that pairs an object array with a page reference.
 */
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages {
	public partial class SubmitPage : BasePage<SubmitViewModel> {
		private class ParentContext {
			internal object[] parentValues;
			internal SubmitPage root;

			public ParentContext() {
			}
		}
	}
}
