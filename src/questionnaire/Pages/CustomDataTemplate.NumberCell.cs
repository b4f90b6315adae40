/*
 * Builds, in code, the list cell for a numeric question. The cell is a bordered frame holding an
 * optional section header, a question row with status and action buttons, and an expandable
 * integer entry with a unit label. Most bindings resolve against the cell's own item. The command
 * and enabled-state bindings instead take the element named MainListView as their source, and most
 * of them pass the item itself as the parameter. GetStaticResource and FindReference search the
 * parentValues sequence in order, and both throw KeyNotFoundException on a miss, so building the
 * cell fails if any style, converter or the MainListView name cannot be found.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Questionnaire.Core.Behaviors;

namespace Questionnaire.Core.Pages {
	public partial class CustomDataTemplate : ResourceDictionary {

		private sealed partial class NumberControlTemplateLoader {

			/// <summary>
			/// Every call builds a new, separate element tree, so no view is shared between cells.
			/// Plain string paths bind to the cell's item; bindings that set a source read from the
			/// list view instead.
			/// </summary>
			internal object LoadDataTemplate() {
				var cell = new ViewCell();
				// Gives each cell its own name scope, kept apart from the scopes of other cells.
				NameScope.SetNameScope(cell, new NameScope());

				var frame = new Frame();
				frame.Style = (Style)GetStaticResource("ItemFrameStyle");
				// The frame's padding is painted with FrameBorderColor around the white grid set
				// just below, so FrameBorderWidth acts as the border thickness.
				frame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
				frame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");

				var outerGrid = new Grid();
				outerGrid.Style = (Style)GetStaticResource("CellGridStyle");
				outerGrid.SetValue(VisualElement.BackgroundColorProperty, Color.White);

				var mainStack = new StackLayout();
				mainStack.SetValue(View.VerticalOptionsProperty, LayoutOptions.Fill);

				// Section header
				var headerStack = new StackLayout();
				// The header row takes part in layout only while the item's DisplaySectionHeader
				// is true.
				headerStack.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
				headerStack.Style = (Style)GetStaticResource("QuestionHeaderStyle");

				var headerLabel = new Label();
				headerLabel.SetBinding(Label.TextProperty, "SectionHeader");
				headerLabel.Style = (Style)GetStaticResource("HeaderLabelStyle");
				headerStack.Children.Add(headerLabel);
				mainStack.Children.Add(headerStack);

				// Question row
				var questionGrid = new Grid();
				questionGrid.Style = (Style)GetStaticResource("NoPaddingCellGridStyle");
				questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var questionLabel = new Label();
				questionLabel.SetValue(Grid.ColumnProperty, 0);
				questionLabel.SetBinding(Label.TextProperty, "Question");
				questionLabel.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);

				var questionTap = new TapGestureRecognizer();
				// The path Parent.BindingContext starts at the MainListView element and reaches
				// the command on its parent's context; the "." parameter hands the tapped item to
				// that command.
				questionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("Parent.BindingContext.QuestionLabelCommand", source: FindReference("MainListView")));
				questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				questionLabel.GestureRecognizers.Add(questionTap);
				questionGrid.Children.Add(questionLabel);

				// Status icons and action buttons
				var iconGrid = new Grid();
				iconGrid.SetValue(Grid.ColumnProperty, 1);
				iconGrid.Style = (Style)GetStaticResource("NoPaddingCellGridStyle");
				iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				// The five auto-width columns match the button column indexes 0 to 4 set below;
				// the single row fixes the icon height at 26 units.
				iconGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });

				var requiredButton = new Button();
				requiredButton.SetValue(Grid.ColumnProperty, 0);
				// Incomplete is passed through the converter to choose the icon; the button shows
				// only when Mandatory is true.
				requiredButton.SetBinding(Button.ImageProperty, new Binding("Incomplete", converter: (IValueConverter)GetStaticResource("RequiredControlIconConverter")));
				requiredButton.Style = (Style)GetStaticResource("ButtonImageStyle");
				requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");
				iconGrid.Children.Add(requiredButton);

				var notApplicableButton = new Button();
				notApplicableButton.SetValue(Grid.ColumnProperty, 1);
				// Unlike the other icons, the image here is fixed, and only its visibility follows
				// the item.
				notApplicableButton.SetValue(Button.ImageProperty, new FileImageSource { File = "NA.png" });
				notApplicableButton.SetBinding(VisualElement.IsVisibleProperty, "NotApplicable");
				notApplicableButton.Style = (Style)GetStaticResource("ButtonImageStyle");
				iconGrid.Children.Add(notApplicableButton);

				var failedButton = new Button();
				failedButton.SetValue(Grid.ColumnProperty, 2);
				failedButton.SetBinding(Button.ImageProperty, "FailedImageFile");
				failedButton.Style = (Style)GetStaticResource("ButtonImageStyle");
				failedButton.SetBinding(Button.CommandProperty, new Binding("Parent.BindingContext.GotoFailedReasonCommand", source: FindReference("MainListView")));
				failedButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
				iconGrid.Children.Add(failedButton);

				var notesButton = new Button();
				notesButton.SetValue(Grid.ColumnProperty, 3);
				notesButton.SetBinding(Button.ImageProperty, "NoteImageFile");
				notesButton.Style = (Style)GetStaticResource("ButtonImageStyle");
				notesButton.SetBinding(Button.CommandProperty, new Binding("Parent.BindingContext.GotoNotesCommand", source: FindReference("MainListView")));
				notesButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
				iconGrid.Children.Add(notesButton);

				var cameraButton = new Button();
				cameraButton.SetValue(Grid.ColumnProperty, 4);
				cameraButton.SetBinding(Button.ImageProperty, "CameraImageFile");
				cameraButton.Style = (Style)GetStaticResource("ButtonImageStyle");
				cameraButton.SetBinding(Button.CommandProperty, new Binding("Parent.BindingContext.GotoImageCommand", source: FindReference("MainListView")));
				cameraButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
				iconGrid.Children.Add(cameraButton);

				questionGrid.Children.Add(iconGrid);
				mainStack.Children.Add(questionGrid);

				// Integer answer
				var answerStack = new StackLayout();
				// The entry and unit label show only while the item's IsExpanded is true.
				answerStack.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");

				var answerGrid = new Grid();
				answerGrid.Style = (Style)GetStaticResource("NoPaddingCellGridStyle");
				answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				// The entry takes the auto column and the unit label the star column; the third,
				// fixed 40-unit column holds no child.
				answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

				var integerEntry = new Entry();
				integerEntry.SetValue(Grid.ColumnProperty, 0);
				// Because the binding is TwoWay, typed text goes back through IntegerConverter
				// into IntegerValue. The keyboard is numeric and the text is capped at 20
				// characters.
				integerEntry.SetBinding(Entry.TextProperty, new Binding("IntegerValue", BindingMode.TwoWay, (IValueConverter)GetStaticResource("IntegerConverter")));
				integerEntry.SetValue(InputView.KeyboardProperty, Keyboard.Numeric);
				integerEntry.SetValue(InputView.MaxLengthProperty, 20);
				integerEntry.SetBinding(VisualElement.WidthRequestProperty, "ControlWidth");
				// Editing is enabled or disabled for every cell at once, from the list's parent
				// context.
				integerEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("Parent.BindingContext.IsControlEnabled", source: FindReference("MainListView")));

				var unfocusedBehavior = new EventToCommandBehavior();
				unfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
				unfocusedBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
				// This path reads EntryUnfocusedCommand from the list view's own BindingContext,
				// without the Parent step the other command bindings use.
				unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: FindReference("MainListView")));
				unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
				integerEntry.Behaviors.Add(unfocusedBehavior);
				answerGrid.Children.Add(integerEntry);

				var unitLabel = new Label();
				unitLabel.SetValue(Grid.ColumnProperty, 1);
				unitLabel.SetBinding(Label.TextProperty, "UnitOfMeasure");
				unitLabel.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
				// The left margin spaces the unit away from the entry, and the top margin drops it
				// by 10 units.
				unitLabel.SetValue(View.MarginProperty, new Thickness(10, 10, 0, 0));
				answerGrid.Children.Add(unitLabel);

				answerStack.Children.Add(answerGrid);
				mainStack.Children.Add(answerStack);

				outerGrid.Children.Add(mainStack);
				frame.Content = outerGrid;
				// The tree is nested from the inside out: stack into grid, grid into frame, and
				// frame into the cell's view.
				cell.View = frame;
				return cell;
			}

			/// <summary>
			/// Returns the first match while walking parentValues in order. A ResourceDictionary is
			/// checked directly, and a VisualElement through its Resources. Application resources
			/// are tried only after every parent misses. An entry that comes earlier therefore
			/// hides one with the same key later on. For example, an ItemFrameStyle found in the
			/// second parent is returned, and the application copy is never checked. The casts at
			/// the call sites throw if the stored value has a different type.
			/// </summary>
			private object GetStaticResource(string key) {
				foreach (var parent in parentValues) {
					if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var value))
						return value;
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out value))
						return value;
				}
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
					return applicationValue;
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}

			/// <summary>
			/// Only BindableObject parents that have a name scope are searched, and the first
			/// non-null FindByName result wins. Parents without a scope, or where the name is
			/// missing, are skipped until the list runs out.
			/// </summary>
			private object FindReference(string name) {
				foreach (var parent in parentValues) {
					if (parent is BindableObject bindable) {
						var value = NameScope.GetNameScope(bindable)?.FindByName(name);
						if (value != null)
							return value;
					}
				}
				throw new KeyNotFoundException($"Can not find the object referenced by `{name}`");
			}
		}
	}
}
