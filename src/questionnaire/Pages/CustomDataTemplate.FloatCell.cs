/*
 * Builds, in code, the list row used for a floating-point question. The row has an optional
 * section header, a question label, a strip of status and action icons, and a numeric entry with
 * its unit. Most values are bound to the row's item. Commands and the enabled state are reached
 * through the element named "MainListView", found by FindByName. Styles and converters come from
 * FindResource, which searches the parentValues sequence and then the application resources. Both
 * helpers throw if nothing matches, so a missing style key or list name fails while the template
 * is being loaded.
 */
using System;
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.Converters;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Questionnaire.Core.Pages
{
	public partial class CustomDataTemplate : ResourceDictionary
	{
		private sealed partial class FloatControlTemplateLoader
		{
			/// <summary>
			/// Creates a fresh element tree each time it is called and returns it as a ViewCell.
			/// Every child is attached before the cell is returned.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var cell = new ViewCell();
				// Gives the cell its own name scope, so names registered inside one row stay
				// separate from other rows.
				NameScope.SetNameScope(cell, new NameScope());

				var frame = new Frame();
				frame.Style = (Style)FindResource("ItemFrameStyle");
				// The frame's background is the border colour and the white grid sits inside it,
				// so the bound padding becomes a coloured band. For example, a FrameBorderWidth of
				// 2 leaves a 2-unit band of FrameBorderColor on each side.
				frame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
				frame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");

				var cellGrid = new Grid();
				cellGrid.Style = (Style)FindResource("CellGridStyle");
				cellGrid.BackgroundColor = Color.White;

				var contentStack = new StackLayout();
				contentStack.VerticalOptions = LayoutOptions.Fill;

				var headerStack = new StackLayout();
				// The header is hidden unless the item sets DisplaySectionHeader.
				headerStack.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
				headerStack.Style = (Style)FindResource("QuestionHeaderStyle");

				var headerLabel = new Label();
				headerLabel.SetBinding(Label.TextProperty, "SectionHeader");
				headerLabel.Style = (Style)FindResource("HeaderLabelStyle");
				headerStack.Children.Add(headerLabel);
				contentStack.Children.Add(headerStack);

				var questionGrid = new Grid();
				questionGrid.Style = (Style)FindResource("NoPaddingCellGridStyle");
				// The question text takes the remaining width (Star), and the icon strip keeps
				// only the width its icons need (Auto).
				questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var questionLabel = new Label();
				Grid.SetColumn(questionLabel, 0);
				questionLabel.SetBinding(Label.TextProperty, "Question");
				questionLabel.FontAttributes = FontAttributes.Bold;

				var questionTap = new TapGestureRecognizer();
				// The path starts at the list view and goes through its Parent's BindingContext,
				// so the command comes from the page-level context rather than from the row item.
				questionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("Parent.BindingContext.QuestionLabelCommand", source: FindByName("MainListView")));
				// A binding path of "." passes the row's own item as the command parameter. The
				// failed, notes and camera buttons below do the same.
				questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				questionLabel.GestureRecognizers.Add(questionTap);
				questionGrid.Children.Add(questionLabel);

				var iconGrid = new Grid();
				Grid.SetColumn(iconGrid, 1);
				iconGrid.Style = (Style)FindResource("NoPaddingCellGridStyle");
				// Five Auto columns, one for each icon (0 required, 1 not-applicable, 2 failed, 3
				// notes, 4 camera). The single row is fixed at 26 units high.
				iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				iconGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });

				var requiredButton = new Button();
				Grid.SetColumn(requiredButton, 0);
				// The icon is chosen by RequiredControlIconConverter from the item's Incomplete
				// value. It is shown only for questions marked Mandatory.
				requiredButton.SetBinding(Button.ImageProperty, new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
				requiredButton.Style = (Style)FindResource("ButtonImageStyle");
				requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");
				iconGrid.Children.Add(requiredButton);

				var notApplicableButton = new Button();
				Grid.SetColumn(notApplicableButton, 1);
				// A fixed image, not a binding; only its visibility follows NotApplicable.
				notApplicableButton.SetValue(Button.ImageProperty, (FileImageSource)"NA.png");
				notApplicableButton.SetBinding(VisualElement.IsVisibleProperty, "NotApplicable");
				notApplicableButton.Style = (Style)FindResource("ButtonImageStyle");
				iconGrid.Children.Add(notApplicableButton);

				var failedButton = new Button();
				Grid.SetColumn(failedButton, 2);
				failedButton.SetBinding(Button.ImageProperty, "FailedImageFile");
				failedButton.Style = (Style)FindResource("ButtonImageStyle");
				failedButton.SetBinding(Button.CommandProperty, new Binding("Parent.BindingContext.GotoFailedReasonCommand", source: FindByName("MainListView")));
				failedButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
				iconGrid.Children.Add(failedButton);

				var notesButton = new Button();
				Grid.SetColumn(notesButton, 3);
				notesButton.SetBinding(Button.ImageProperty, "NoteImageFile");
				notesButton.Style = (Style)FindResource("ButtonImageStyle");
				notesButton.SetBinding(Button.CommandProperty, new Binding("Parent.BindingContext.GotoNotesCommand", source: FindByName("MainListView")));
				notesButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
				iconGrid.Children.Add(notesButton);

				var cameraButton = new Button();
				Grid.SetColumn(cameraButton, 4);
				cameraButton.SetBinding(Button.ImageProperty, "CameraImageFile");
				cameraButton.Style = (Style)FindResource("ButtonImageStyle");
				cameraButton.SetBinding(Button.CommandProperty, new Binding("Parent.BindingContext.GotoImageCommand", source: FindByName("MainListView")));
				cameraButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
				iconGrid.Children.Add(cameraButton);

				questionGrid.Children.Add(iconGrid);
				contentStack.Children.Add(questionGrid);

				var answerStack = new StackLayout();
				// The answer area appears only while the item's IsExpanded is true.
				answerStack.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");

				var answerGrid = new Grid();
				answerGrid.Style = (Style)FindResource("NoPaddingCellGridStyle");
				answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				// Column 0 fits the entry, column 1 takes the rest for the unit, and column 2
				// reserves 40 units at the right edge.
				answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

				var valueEntry = new Entry();
				Grid.SetColumn(valueEntry, 0);
				// A two-way binding, so text typed here passes through FloatConverter back into
				// FloatValue. The numeric keyboard and the 20-character limit bound what can be
				// typed.
				valueEntry.SetBinding(Entry.TextProperty, new Binding("FloatValue", BindingMode.TwoWay, (IValueConverter)FindResource("FloatConverter")));
				valueEntry.Keyboard = Keyboard.Numeric;
				valueEntry.MaxLength = 20;
				valueEntry.SetBinding(VisualElement.WidthRequestProperty, "ControlWidth");
				// Editing is enabled or disabled for every row at once, through the page context's
				// IsControlEnabled.
				valueEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("Parent.BindingContext.IsControlEnabled", source: FindByName("MainListView")));

				var unfocusedBehavior = new EventToCommandBehavior();
				unfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
				unfocusedBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
				// This path reads the list view's own BindingContext, not its Parent's as the
				// other commands do. When the entry loses focus, the Unfocused event is routed to
				// EntryUnfocusedCommand.
				unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: FindByName("MainListView")));
				unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
				valueEntry.Behaviors.Add(unfocusedBehavior);
				answerGrid.Children.Add(valueEntry);

				var unitLabel = new Label();
				Grid.SetColumn(unitLabel, 1);
				unitLabel.SetBinding(Label.TextProperty, "UnitOfMeasure");
				unitLabel.FontAttributes = FontAttributes.Bold;
				unitLabel.Margin = new Thickness(10, 10, 0, 0);
				answerGrid.Children.Add(unitLabel);

				answerStack.Children.Add(answerGrid);
				contentStack.Children.Add(answerStack);
				cellGrid.Children.Add(contentStack);
				frame.Content = cellGrid;
				cell.View = frame;
				return cell;
			}

			/// <summary>
			/// Searches parentValues in order and returns the first match, so earlier entries take
			/// precedence. Each entry is checked as a ResourceDictionary, then as a resources
			/// provider whose resources already exist.
			/// </summary>
			private object FindResource(string key)
			{
				foreach (var parent in parentValues)
				{
					if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var value))
						return value;
					if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out value))
						return value;
				}
				// This is the last place searched; if the key is absent here too, the call throws.
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;
				throw new InvalidOperationException($"StaticResource not found for key {key}");
			}

			/// <summary>
			/// Returns the first non-null element registered under the name in the name scope of
			/// any BindableObject in parentValues. Entries with no name scope are skipped.
			/// </summary>
			private object FindByName(string name)
			{
				foreach (var parent in parentValues)
				{
					if (parent is BindableObject bindable)
					{
						var found = NameScope.GetNameScope(bindable)?.FindByName(name);
						if (found != null)
							return found;
					}
				}
				throw new InvalidOperationException($"Can not find the object referenced by `{name}`");
			}
		}
	}
}
