/*
 * Builds in code the view shown when a list row is swiped right. It is a stack of two styled
 * grids, each holding one button, which sends the row's item to the list page's edit or
 * quick-accept command. Named elements and styles are looked up through parentValues, and styles
 * fall back to application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
	public partial class SectionListPage : BasePage<SectionListViewModel>
	{
		private sealed partial class RightSwipeTemplateLoader
		{
			/// <summary>
			/// Each call builds new views. A style key that is not found yields null, and casting
			/// null to Style leaves that view with its default look.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var mainListView = FindByName("MainListView");

				var rootLayout = new StackLayout { Style = (Style)FindResource("SwipeStackLayoutStyle") };

				var editCellGrid = new Grid { Style = (Style)FindResource("SwipeCellGridStyle") };
				var editButtonGrid = new Grid { Style = (Style)FindResource("SwipeCellGridStyle") };
				var editButton = new Button
				{
					Text = "Edit",
					Style = (Style)FindResource("SwipeButtonTextStyle")
				};
				// The command comes from the list view's BindingContext, the page's view model,
				// rather than from the row. The parameter binding below uses "." so the command
				// receives the row's own item.
				editButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.EditCommand", source: mainListView));
				editButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
				editButtonGrid.Children.Add(editButton);
				editCellGrid.Children.Add(editButtonGrid);
				rootLayout.Children.Add(editCellGrid);

				var quickAcceptCellGrid = new Grid { Style = (Style)FindResource("SwipeCellGridStyle") };
				var quickAcceptButtonGrid = new Grid { Style = (Style)FindResource("SwipeCellGridStyle") };
				var quickAcceptButton = new Button
				{
					Text = "Q/A",
					Style = (Style)FindResource("SwipeButtonTextStyle")
				};
				quickAcceptButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.QuickAcceptCommand", source: mainListView));
				quickAcceptButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
				quickAcceptButtonGrid.Children.Add(quickAcceptButton);
				quickAcceptCellGrid.Children.Add(quickAcceptButtonGrid);
				rootLayout.Children.Add(quickAcceptCellGrid);

				return rootLayout;
			}

			/// <summary>
			/// Walks parentValues in order and returns the first match from a name scope attached
			/// to a bindable parent. It returns null when the field is null or no scope holds the
			/// name.
			/// </summary>
			private object FindByName(string name)
			{
				if (parentValues == null)
					return null;

				foreach (var parent in parentValues)
				{
					if (parent is BindableObject bindable)
					{
						var found = NameScope.GetNameScope(bindable)?.FindByName(name);
						if (found != null)
							return found;
					}
				}

				return null;
			}

			/// <summary>
			/// The first parent whose own Resources holds the key wins, and application resources
			/// are tried only after all parents miss.
			/// </summary>
			private object FindResource(string key)
			{
				if (parentValues != null)
				{
					foreach (var parent in parentValues)
					{
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
							return value;
					}
				}

				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;

				return null;
			}
		}
	}
}
