/*
 * Builds, in code, the list cell for a user-defined question: a bordered frame holding a section
 * header, a bold prompt with a required-state icon and, while the item is expanded, entries for
 * the question text and its answer. Styles and converters come from FindStaticResource, which
 * searches the loader's parentValues and then the application's resources. Commands and the
 * enabled state come from the MainListView that FindReference finds in those parents' name scopes.
 * Field values bind to the cell's own item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Questionnaire.Core.Behaviors;

namespace Questionnaire.Core.Pages
{
	public partial class CustomDataTemplate : ResourceDictionary
	{
		private sealed partial class UserDefinedControlTemplateLoader
		{
			/// <summary>
			/// Each call returns a new ViewCell tree, so each row gets its own controls, bindings
			/// and behaviors.
			/// </summary>
			internal object LoadDataTemplate ()
			{
				var viewCell = new ViewCell ();
				// The cell gets a fresh name scope of its own, kept apart from the page's scope
				// where MainListView lives.
				NameScope.SetNameScope (viewCell, new NameScope ());

				var frame = new Frame ();
				frame.Style = (Style)FindStaticResource ("ItemFrameStyle");
				// The frame's padding takes FrameBorderWidth and its background takes
				// FrameBorderColor; the grid inside is painted white, so the padding shows as a
				// colored border of that width.
				frame.SetBinding (Layout.PaddingProperty, new Binding ("FrameBorderWidth"));
				frame.SetBinding (VisualElement.BackgroundColorProperty, new Binding ("FrameBorderColor"));

				var grid = new Grid ();
				grid.Style = (Style)FindStaticResource ("CellGridStyle");
				grid.BackgroundColor = Color.White;

				var rootStack = new StackLayout ();
				rootStack.VerticalOptions = LayoutOptions.Fill;

				var sectionHeaderStack = new StackLayout ();
				// The section header shows only while the item's DisplaySectionHeader is true.
				sectionHeaderStack.SetBinding (VisualElement.IsVisibleProperty, new Binding ("DisplaySectionHeader"));
				sectionHeaderStack.Style = (Style)FindStaticResource ("QuestionHeaderStyle");

				var sectionHeaderLabel = new Label ();
				sectionHeaderLabel.SetBinding (Label.TextProperty, new Binding ("SectionHeader"));
				sectionHeaderLabel.Style = (Style)FindStaticResource ("HeaderLabelStyle");
				sectionHeaderStack.Children.Add (sectionHeaderLabel);
				rootStack.Children.Add (sectionHeaderStack);

				var questionStack = new StackLayout ();
				questionStack.Orientation = StackOrientation.Horizontal;

				var questionLabel = new Label ();
				questionLabel.Text = "Enter your custom question";
				questionLabel.FontAttributes = FontAttributes.Bold;

				var questionTapGesture = new TapGestureRecognizer ();
				// The tap runs the QuestionLabelCommand of the list's Parent's BindingContext, not
				// a command on the item; the parameter "." below passes the tapped item itself.
				questionTapGesture.SetBinding (TapGestureRecognizer.CommandProperty,
					new Binding ("Parent.BindingContext.QuestionLabelCommand", source: FindReference ("MainListView")));
				questionTapGesture.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
				questionLabel.GestureRecognizers.Add (questionTapGesture);
				questionStack.Children.Add (questionLabel);

				var requiredIconButton = new Button ();
				Grid.SetColumn (requiredIconButton, 5);
				requiredIconButton.SetBinding (Button.ImageProperty,
					new Binding ("Incomplete", converter: (IValueConverter)FindStaticResource ("RequiredControlIconConverter")));
				requiredIconButton.Margin = new Thickness (30, 0, 0, 0);
				requiredIconButton.Style = (Style)FindStaticResource ("ButtonImageStyle");
				requiredIconButton.HeightRequest = 24;
				// The icon shows only for Mandatory items, and its image follows Incomplete
				// through RequiredControlIconConverter.
				requiredIconButton.SetBinding (VisualElement.IsVisibleProperty, new Binding ("Mandatory"));
				questionStack.Children.Add (requiredIconButton);
				rootStack.Children.Add (questionStack);

				var expandedStack = new StackLayout ();
				expandedStack.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsExpanded"));

				var questionEntry = new Entry ();
				questionEntry.SetBinding (Entry.TextProperty, new Binding ("QuestionText", BindingMode.TwoWay));
				// The question entry reads IsControlEnabled from the list's own BindingContext,
				// while the answer entry below reads it from the list's Parent's BindingContext.
				questionEntry.SetBinding (VisualElement.IsEnabledProperty,
					new Binding ("BindingContext.IsControlEnabled", source: FindReference ("MainListView")));
				questionEntry.MaxLength = 1000;

				// When the entry loses focus, this behavior runs EntryUnfocusedCommand from the
				// list's Parent's BindingContext, with the cell's item as its parameter.
				var questionUnfocusedBehavior = new EventToCommandBehavior ();
				questionUnfocusedBehavior.SetValue (EventToCommandBehavior.EventNameProperty, "Unfocused");
				questionUnfocusedBehavior.SetValue (EventToCommandBehavior.UseInputParameterProperty, true);
				questionUnfocusedBehavior.SetBinding (EventToCommandBehavior.CommandProperty,
					new Binding ("Parent.BindingContext.EntryUnfocusedCommand", source: FindReference ("MainListView")));
				questionUnfocusedBehavior.SetBinding (EventToCommandBehavior.CommandParameterProperty, new Binding ("."));
				questionEntry.Behaviors.Add (questionUnfocusedBehavior);
				expandedStack.Children.Add (questionEntry);

				var answerEntry = new Entry ();
				// TwoWay, so typing writes TextValue back to the item; MaxLength caps the input at
				// 1000 characters.
				answerEntry.SetBinding (Entry.TextProperty, new Binding ("TextValue", BindingMode.TwoWay));
				answerEntry.SetBinding (VisualElement.IsEnabledProperty,
					new Binding ("Parent.BindingContext.IsControlEnabled", source: FindReference ("MainListView")));
				answerEntry.MaxLength = 1000;

				var answerUnfocusedBehavior = new EventToCommandBehavior ();
				answerUnfocusedBehavior.SetValue (EventToCommandBehavior.EventNameProperty, "Unfocused");
				answerUnfocusedBehavior.SetValue (EventToCommandBehavior.UseInputParameterProperty, true);
				answerUnfocusedBehavior.SetBinding (EventToCommandBehavior.CommandProperty,
					new Binding ("Parent.BindingContext.EntryUnfocusedCommand", source: FindReference ("MainListView")));
				answerUnfocusedBehavior.SetBinding (EventToCommandBehavior.CommandParameterProperty, new Binding ("."));
				answerEntry.Behaviors.Add (answerUnfocusedBehavior);
				expandedStack.Children.Add (answerEntry);

				rootStack.Children.Add (expandedStack);
				grid.Children.Add (rootStack);
				frame.Content = grid;
				viewCell.View = frame;
				return viewCell;
			}

			/// <summary>
			/// Returns the first value found for key. It checks each parent in order, either a
			/// ResourceDictionary itself or a VisualElement's Resources, then
			/// Application.Current.Resources, and returns null if none has it. Because parentValues
			/// ends with the current page, enclosing parents are searched before the page.
			/// </summary>
			object FindStaticResource (string key)
			{
				if (parentValues != null)
				{
					foreach (var parent in parentValues)
					{
						if (parent is ResourceDictionary dictionary && dictionary.TryGetValue (key, out var dictionaryValue))
							return dictionaryValue;
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out var elementValue))
							return elementValue;
					}
				}
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue (key, out var applicationValue))
					return applicationValue;
				return null;
			}

			/// <summary>
			/// Looks the name up in the name scope of each bindable parent in order and returns the
			/// first match, or null. MainListView is expected in the scope of the current page,
			/// which is the last entry of parentValues.
			/// </summary>
			object FindReference (string name)
			{
				if (parentValues == null)
					return null;
				foreach (var parent in parentValues)
				{
					if (parent is BindableObject bindable)
					{
						var scope = NameScope.GetNameScope (bindable);
						var found = scope?.FindByName (name);
						if (found != null)
							return found;
					}
				}
				return null;
			}
		}
	}
}
