/*
 * Builds a list item template whose cells each hold an empty frame 400 units tall, so every item
 * shows as fixed-height blank space.
 */
using global::Xamarin.Forms;

namespace Questionnaire.Core.Pages {
	public partial class QuestionPage : global::Questionnaire.Core.Pages.BasePage<global::Questionnaire.Core.ViewModels.QuestionViewModel> {
		private static global::Xamarin.Forms.DataTemplate CreateFrameItemTemplate ()
		{
			// The factory runs for each cell created, so every item gets its own cell and frame.
			return new global::Xamarin.Forms.DataTemplate (() => {
				global::Xamarin.Forms.ViewCell cell = new global::Xamarin.Forms.ViewCell ();
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (cell, new global::Xamarin.Forms.Internals.NameScope ());
				global::Xamarin.Forms.Frame view = new global::Xamarin.Forms.Frame ();
				view.HeightRequest = 400d;
				cell.View = view;
				return cell;
			});
		}
	}
}
