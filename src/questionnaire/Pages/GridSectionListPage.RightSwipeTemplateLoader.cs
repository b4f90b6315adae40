/*
 * Builds the right-swipe row for a section list in code: a styled stack of Edit and Q/A buttons
 * whose commands come from the list view's binding context. Each button passes its row's item as
 * the parameter, and styles come from parent resources before application resources.
 */
namespace Questionnaire.Core.Pages {
	using Xamarin.Forms;
	
	
	public partial class GridSectionListPage : BasePage<Questionnaire.Core.ViewModels.SectionListViewModel> {
		
		private sealed partial class RightSwipeTemplateLoader {
			
			internal object LoadDataTemplate() {
				var rowLayout = new StackLayout();
				rowLayout.Style = FindStyle("SwipeStackLayoutStyle");
				rowLayout.Children.Add(CreateSwipeCell("Edit", "BindingContext.EditCommand"));
				rowLayout.Children.Add(CreateSwipeCell("Q/A", "BindingContext.QuickAcceptCommand"));
				return rowLayout;
			}
			
			private View CreateSwipeCell(string text, string commandPath) {
				var outerGrid = new Grid();
				outerGrid.Style = FindStyle("SwipeCellGridStyle");
				var innerGrid = new Grid();
				innerGrid.Style = FindStyle("SwipeCellGridStyle");
				var button = new Button();
				button.Text = text;
				button.Style = FindStyle("SwipeButtonTextStyle");
				// The path starts at the BindingContext of the element named MainListView, so
				// buttons inside a row reach the list's commands.
				button.SetBinding(Button.CommandProperty, new Binding(commandPath, source: FindListView()));
				// The path "." passes the row's bound item itself to the command.
				button.SetBinding(Button.CommandParameterProperty, new Binding("."));
				innerGrid.Children.Add(button);
				outerGrid.Children.Add(innerGrid);
				return outerGrid;
			}
			
			private Style FindStyle(string key) {
				if (parentValues != null) {
					foreach (var parent in parentValues) {
						// The first parent holding the key wins; if its value is not a Style, null
						// is returned without checking further sources.
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
							return value as Style;
					}
				}
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue as Style;
				return null;
			}
			
			private object FindListView() {
				if (parentValues != null) {
					foreach (var parent in parentValues) {
						if (parent is Element element) {
							// The first parent whose name scope resolves MainListView supplies the
							// binding source.
							var listView = element.FindByName<object>("MainListView");
							if (listView != null)
								return listView;
						}
					}
				}
				return null;
			}
		}
	}
}
