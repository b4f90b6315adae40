/*
 * Builds, in code, the list cell for a timestamp-entry question and returns it as a ViewCell. The
 * layout stacks an optional section header above a framed body. The body holds the question row
 * (not-applicable toggle, colored bar, question text and answer text), a strip of option icons,
 * and an expandable area with a comment entry, a timestamp button and a "Set Time" button. Item
 * values such as Question, EditorText and IsExpanded bind against each cell's own binding context.
 * Every command binds to the BindingContext of the element named "MainListView", with the item
 * itself passed as the parameter. Styles, converters and that element are looked up through the
 * parentValues chain, then the application resources.
 */
using System;
using System.Collections.Generic;
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Questionnaire.Core.Pages
{
	public partial class QuestionPage : BasePage<QuestionViewModel>
	{
		private sealed partial class TimestampEntryTemplateLoader
		{
			/// <summary>
			/// Creates a new, independent view tree on each call, so each ViewCell gets its own
			/// controls and bindings. Any missing style, converter or named element throws, and no
			/// cell is produced.
			/// </summary>
			internal object LoadDataTemplate()
			{
				// Resolved first because every command binding below uses it as its source, so
				// those commands reach the list's view model rather than the row item. If the name
				// is not found, the throw happens before any view is built.
				var mainListView = ResolveReference("MainListView");

				// Section header row
				var cellGridHeaderRow = new Grid
				{
					Style = (Style)ResolveStaticResource("QuestionHeaderStyle"),
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Auto }
					}
				};
				// The header row's visibility is bound separately from the frame's ShowSection, so
				// a header can be shown while the item frame below it is hidden.
				cellGridHeaderRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
				cellGridHeaderRow.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SectionNA", converter: (IValueConverter)ResolveStaticResource("SectionNABGColorConverter")));

				var sectionHeaderLabel = new Label
				{
					Style = (Style)ResolveStaticResource("HeaderLabelStyle"),
					BackgroundColor = Color.Transparent,
					Padding = new Thickness(0, 3, 0, 0)
				};
				// Only column 0 of the three header columns is filled, so the star width gives the
				// label all the space the row has.
				Grid.SetColumn(sectionHeaderLabel, 0);
				sectionHeaderLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
				cellGridHeaderRow.Children.Add(sectionHeaderLabel);

				// Question text with the not applicable toggle
				var questionGrid = new Grid
				{
					Padding = new Thickness(0),
					Margin = new Thickness(0),
					RowDefinitions =
					{
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto }
					},
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = new GridLength(8) },
						new ColumnDefinition { Width = GridLength.Star }
					}
				};
				// questionGrid sits in row 0, column 0 (the star column) of cellGridButtons,
				// beside the option icons in column 1.
				Grid.SetColumn(questionGrid, 0);

				var answerNA = new ImageButton
				{
					Style = (Style)ResolveStaticResource("ButtonIcon28Style"),
					VerticalOptions = LayoutOptions.Start
				};
				Grid.SetRow(answerNA, 0);
				Grid.SetColumn(answerNA, 0);
				// The icon is derived from NotApplicable by the converter; a tap sends the whole
				// item to ChangeNACommand on the list's view model.
				answerNA.SetBinding(ImageButton.SourceProperty, new Binding("NotApplicable", converter: (IValueConverter)ResolveStaticResource("NAImageConverter")));
				answerNA.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ChangeNACommand", source: mainListView));
				answerNA.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				questionGrid.Children.Add(answerNA);

				// Placed in the fixed 8-unit column between the toggle and the text, so only its
				// background color (QuestionBarBackground) is visible, as a narrow bar.
				var questionBar = new StackLayout();
				Grid.SetRow(questionBar, 0);
				Grid.SetColumn(questionBar, 1);
				questionBar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("QuestionBarBackground"));
				questionGrid.Children.Add(questionBar);

				var questionText = new Label
				{
					Style = (Style)ResolveStaticResource("LabelWithThemeStyle")
				};
				Grid.SetRow(questionText, 0);
				Grid.SetColumn(questionText, 2);
				questionText.SetBinding(Label.TextProperty, new Binding("Question"));
				// Tapping the question text raises QuestionLabelCommand on the list's view model
				// with this item as the parameter.
				var questionTapGestureRecognizer = new TapGestureRecognizer();
				questionTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.QuestionLabelCommand", source: mainListView));
				questionTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				questionText.GestureRecognizers.Add(questionTapGestureRecognizer);
				questionGrid.Children.Add(questionText);

				var editorAnswerText = new Label
				{
					Style = (Style)ResolveStaticResource("LabelWithThemeStyle")
				};
				Grid.SetRow(editorAnswerText, 1);
				Grid.SetColumn(editorAnswerText, 2);
				// Shows the same EditorText that the comment entry edits two-way, so typed text
				// also appears here whenever ShowEditorAnswer is true.
				editorAnswerText.SetBinding(Label.TextProperty, new Binding("EditorText"));
				editorAnswerText.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowEditorAnswer"));
				questionGrid.Children.Add(editorAnswerText);

				// Option buttons
				var optionButtonGrid = new Grid
				{
					Padding = new Thickness(0),
					Margin = new Thickness(0),
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Auto }
					},
					RowDefinitions =
					{
						new RowDefinition { Height = new GridLength(26) }
					}
				};
				// Each icon below takes one of the five auto-width columns, left to right in the
				// order they are added. All of them share the single 26-unit row.
				Grid.SetColumn(optionButtonGrid, 1);

				var qOptIncomplete = new ImageButton
				{
					Style = (Style)ResolveStaticResource("ButtonIconStyle")
				};
				Grid.SetColumn(qOptIncomplete, 0);
				// Only shown for Mandatory items. It has no command, so it acts as a status
				// indicator whose icon follows Incomplete through the converter.
				qOptIncomplete.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)ResolveStaticResource("RequiredControlIconConverter")));
				qOptIncomplete.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mandatory"));
				optionButtonGrid.Children.Add(qOptIncomplete);

				var qOptFailed = new ImageButton
				{
					Style = (Style)ResolveStaticResource("ButtonIconStyle")
				};
				Grid.SetColumn(qOptFailed, 1);
				qOptFailed.SetBinding(ImageButton.SourceProperty, new Binding("FailedImageFile"));
				qOptFailed.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoFailedReasonCommand", source: mainListView));
				qOptFailed.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				optionButtonGrid.Children.Add(qOptFailed);

				var qOptNotes = new ImageButton
				{
					Style = (Style)ResolveStaticResource("ButtonIconStyle")
				};
				Grid.SetColumn(qOptNotes, 2);
				qOptNotes.SetBinding(ImageButton.SourceProperty, new Binding("NoteImageFile"));
				qOptNotes.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoNotesCommand", source: mainListView));
				qOptNotes.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				optionButtonGrid.Children.Add(qOptNotes);

				var qOptTakePhoto = new ImageButton
				{
					Style = (Style)ResolveStaticResource("ButtonIconStyle")
				};
				Grid.SetColumn(qOptTakePhoto, 3);
				qOptTakePhoto.SetBinding(ImageButton.SourceProperty, new Binding("CameraImageFile"));
				qOptTakePhoto.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoImageCommand", source: mainListView));
				qOptTakePhoto.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				optionButtonGrid.Children.Add(qOptTakePhoto);

				// The quick-photo icon keeps a fixed image and binds only its command, unlike the
				// other icons, whose images come from item properties.
				var qOptQuickPhoto = new ImageButton
				{
					Source = "cameraflash.png",
					Style = (Style)ResolveStaticResource("ButtonIconStyle")
				};
				Grid.SetColumn(qOptQuickPhoto, 4);
				qOptQuickPhoto.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.QuickPhotoCommand", source: mainListView));
				qOptQuickPhoto.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				optionButtonGrid.Children.Add(qOptQuickPhoto);

				var cellGridButtons = new Grid
				{
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Auto }
					},
					RowDefinitions =
					{
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto }
					}
				};
				cellGridButtons.Children.Add(questionGrid);
				cellGridButtons.Children.Add(optionButtonGrid);

				// Expanded section with comment, timestamp and set time
				var qOptComment = new CustomEntry
				{
					Style = (Style)ResolveStaticResource("EntryWithThemeStyle"),
					IsEnabled = true,
					MaxLength = 1000
				};
				// TwoWay, so text typed here is written straight back to the item's EditorText.
				qOptComment.SetBinding(Entry.TextProperty, new Binding("EditorText", BindingMode.TwoWay));
				// When the entry loses focus, the behavior raises EntryUnfocusedCommand on the
				// list's view model. The item is bound as the command parameter, and
				// UseInputParameter is switched on.
				var evtCmdEntryUnfocused = new EventToCommandBehavior();
				evtCmdEntryUnfocused.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
				evtCmdEntryUnfocused.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
				evtCmdEntryUnfocused.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: mainListView));
				evtCmdEntryUnfocused.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
				qOptComment.Behaviors.Add(evtCmdEntryUnfocused);

				// The light gray background with 1-unit padding shows as a thin border around the
				// entry. The white commentColumn behind it fills the star column of remarkGrid.
				var questionCommentSection = new StackLayout
				{
					BackgroundColor = Color.LightGray,
					Padding = new Thickness(1)
				};
				questionCommentSection.Children.Add(qOptComment);

				var commentColumn = new StackLayout
				{
					BackgroundColor = Color.White
				};
				Grid.SetColumn(commentColumn, 0);
				commentColumn.Children.Add(questionCommentSection);

				// Wrapped below in the same light gray, 1-unit padded stack as the entry, so both
				// controls get matching borders.
				var timestampButton = new ImageButton
				{
					Source = "dropdown.png",
					Style = (Style)ResolveStaticResource("ButtonIconStyle"),
					BackgroundColor = Color.White,
					HeightRequest = 34,
					WidthRequest = 36
				};
				// Tapping raises ShowTimestampCommand on the list's view model for this item.
				timestampButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ShowTimestampCommand", BindingMode.TwoWay, source: mainListView));
				timestampButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

				var timestampSection = new StackLayout
				{
					BackgroundColor = Color.LightGray,
					Padding = new Thickness(1)
				};
				timestampSection.Children.Add(timestampButton);

				var timestampColumn = new StackLayout
				{
					BackgroundColor = Color.White
				};
				Grid.SetColumn(timestampColumn, 1);
				timestampColumn.Children.Add(timestampSection);

				// Sits in column 2 of remarkGrid and raises SetTimeCommand for this item.
				var setTimeButton = new Button
				{
					Text = "Set Time",
					WidthRequest = 100,
					FontSize = 14,
					HeightRequest = 34
				};
				Grid.SetColumn(setTimeButton, 2);
				setTimeButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.SetTimeCommand", source: mainListView));
				setTimeButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

				// Column order is comment (star), timestamp button and Set Time (auto), so the
				// comment entry takes whatever width is left.
				var remarkGrid = new Grid
				{
					Padding = new Thickness(0, 0, 0, 0),
					Margin = new Thickness(0, 0, 0, 0),
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Auto }
					}
				};
				remarkGrid.Children.Add(commentColumn);
				remarkGrid.Children.Add(timestampColumn);
				remarkGrid.Children.Add(setTimeButton);

				var expandedSection = new StackLayout();
				// The whole comment, timestamp and set-time row appears only while the item's
				// IsExpanded is true.
				expandedSection.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpanded"));
				expandedSection.Children.Add(remarkGrid);

				var cellContentLayout = new StackLayout
				{
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					BackgroundColor = Color.White
				};
				cellContentLayout.Children.Add(cellGridButtons);
				cellContentLayout.Children.Add(expandedSection);

				var itemFrame = new Frame
				{
					Style = (Style)ResolveStaticResource("ItemFrameStyle"),
					Content = cellContentLayout
				};
				// The padding exposes the frame's own background (FrameBorderColor) around the
				// white content, forming a border whose thickness follows FrameBorderWidth.
				itemFrame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
				itemFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));
				itemFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSection"));

				var cellStack = new StackLayout
				{
					VerticalOptions = LayoutOptions.Fill,
					Padding = new Thickness(0)
				};
				cellStack.Children.Add(cellGridHeaderRow);
				cellStack.Children.Add(itemFrame);

				var cellGrid = new Grid
				{
					Style = (Style)ResolveStaticResource("CellGridStyle"),
					BackgroundColor = Color.White
				};
				cellGrid.Children.Add(cellStack);

				// Wrapped in a ViewCell so the list can use the tree as a row.
				return new ViewCell { View = cellGrid };
			}

			/// <summary>
			/// Searches parentValues in order. For each entry, it checks a VisualElement's
			/// resources or a non-null Application's resources, and the first match wins. It then
			/// falls back to Application.Current. A key found nowhere throws KeyNotFoundException,
			/// so a misspelled style or converter key stops the cell from loading.
			/// </summary>
			private object ResolveStaticResource(string key)
			{
				object value;
				foreach (var parent in parentValues)
				{
					if (parent is VisualElement element && element.Resources.TryGetValue(key, out value))
						return value;
					if (parent is Application application && application.Resources != null && application.Resources.TryGetValue(key, out value))
						return value;
				}
				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
					return value;
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}

			/// <summary>
			/// Checks the name scope of each BindableObject in parentValues, in order, and returns
			/// the first element registered under the name. Entries that are not bindable, or that
			/// have no name scope, are skipped. If nothing matches, an InvalidOperationException is
			/// thrown.
			/// </summary>
			private object ResolveReference(string name)
			{
				foreach (var parent in parentValues)
				{
					if (parent is BindableObject bindable)
					{
						var target = NameScope.GetNameScope(bindable)?.FindByName(name);
						if (target != null)
							return target;
					}
				}
				throw new InvalidOperationException($"Can not find the object referenced by {name}");
			}
		}
	}
}
