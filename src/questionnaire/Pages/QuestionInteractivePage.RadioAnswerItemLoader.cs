/*
 * Builds in code the ViewCell for one radio-answer question row: an optional section header, then
 * a framed item with question text, answer, comment, a confirm button group and a row of status
 * and action icons. Visual values bind to the row's own item. Commands bind through
 * root.MainListView, so each tap reaches that list's BindingContext and passes the row item as the
 * parameter. Styles and converters are looked up by key, in root's resources first and then the
 * application's, and a missing key throws.
 */
using System.Collections.Generic;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
	public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
	{
		private sealed partial class RadioAnswerItemTemplateLoader
		{
			/// <summary>
			/// Each call creates a new, unshared control tree; any FindResource miss throws
			/// KeyNotFoundException out of this method, so no cell is produced.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var cell = new ViewCell();

				var cellGrid = new Grid
				{
					Style = (Style)FindResource("CellGridStyle"),
					BackgroundColor = Color.White
				};

				var cellStack = new StackLayout
				{
					VerticalOptions = LayoutOptions.Fill,
					Padding = new Thickness(0)
				};

				// Section header
				var sectionHeader = new Grid
				{
					Style = (Style)FindResource("QuestionHeaderStyle")
				};
				// The header shows only on rows whose item sets DisplaySectionHeader, so rows
				// within a section can hide it.
				sectionHeader.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
				// The header background and the NA icon further down both follow the same
				// SectionNA value, each through its own converter.
				sectionHeader.SetBinding(VisualElement.BackgroundColorProperty,
					new Binding("SectionNA", converter: (IValueConverter)FindResource("SectionNABGColorConverter")));
				// The Star column gives the label all spare width, and the two Auto columns fit
				// the NA and edit buttons placed at columns 1 and 2.
				sectionHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				sectionHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				sectionHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var sectionLabel = new Label
				{
					Style = (Style)FindResource("HeaderLabelStyle"),
					BackgroundColor = Color.Transparent,
					Padding = new Thickness(0, 3, 0, 0)
				};
				sectionLabel.SetBinding(Label.TextProperty, "SectionHeader");
				var sectionLabelTap = new TapGestureRecognizer();
				// The source is MainListView, so the BindingContext.SectionLabelCommand path reads
				// the list's context rather than the row item; the "." parameter then hands the
				// row item to that command.
				sectionLabelTap.SetBinding(TapGestureRecognizer.CommandProperty, ListViewBinding("BindingContext.SectionLabelCommand"));
				sectionLabelTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				sectionLabel.GestureRecognizers.Add(sectionLabelTap);
				sectionHeader.Children.Add(sectionLabel, 0, 0);

				var sectionNAButton = new ImageButton
				{
					Style = (Style)FindResource("ButtonIconStyle")
				};
				sectionNAButton.SetBinding(ImageButton.SourceProperty,
					new Binding("SectionNA", converter: (IValueConverter)FindResource("NAImageConverter")));
				sectionNAButton.SetBinding(ImageButton.CommandProperty, ListViewBinding("BindingContext.ChangeSectionNACommand"));
				sectionNAButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				sectionHeader.Children.Add(sectionNAButton, 1, 0);

				var editSectionButton = new ImageButton
				{
					Source = "edit.png",
					Style = (Style)FindResource("ButtonIconStyle")
				};
				editSectionButton.SetBinding(ImageButton.CommandProperty, ListViewBinding("BindingContext.EditSectionCommand"));
				editSectionButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				sectionHeader.Children.Add(editSectionButton, 2, 0);

				cellStack.Children.Add(sectionHeader);

				// Question item
				var itemFrame = new Frame
				{
					Style = (Style)FindResource("ItemFrameStyle")
				};
				// The frame's padding shows its bound background color as a ring around the white
				// frameStack, so FrameBorderWidth and FrameBorderColor together draw the border.
				itemFrame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
				itemFrame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");
				// ShowSection hides the whole item body while the section header above it can
				// still be visible.
				itemFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowSection");

				var frameStack = new StackLayout
				{
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					BackgroundColor = Color.White
				};

				var itemGrid = new Grid
				{
					Margin = new Thickness(0),
					Padding = new Thickness(0)
				};
				// The Star column holds the question content and the Auto column the icon strip,
				// both placed in row 0.
				itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var questionGrid = new Grid
				{
					Padding = new Thickness(0),
					Margin = new Thickness(0)
				};
				// The four rows hold question, answer, comment and confirm group; the three
				// columns hold the NA button, an 8-unit bar and the text.
				questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
				questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var notApplicableButton = new ImageButton
				{
					Style = (Style)FindResource("ButtonIcon28Style"),
					VerticalOptions = LayoutOptions.Start
				};
				notApplicableButton.SetBinding(ImageButton.SourceProperty,
					new Binding("NotApplicable", converter: (IValueConverter)FindResource("NAImageConverter")));
				notApplicableButton.SetBinding(ImageButton.CommandProperty, ListViewBinding("BindingContext.ChangeNACommand"));
				notApplicableButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				questionGrid.Children.Add(notApplicableButton, 0, 0);

				var questionBar = new StackLayout();
				questionBar.SetBinding(VisualElement.BackgroundColorProperty, "QuestionBarBackground");
				// The bar sits in the fixed 8-unit column beside the question text, and its color
				// comes from QuestionBarBackground.
				questionGrid.Children.Add(questionBar, 1, 0);

				var questionLabel = new Label
				{
					Style = (Style)FindResource("LabelWithThemeStyle")
				};
				questionLabel.SetBinding(Label.TextProperty, "Question");
				var questionLabelTap = new TapGestureRecognizer();
				// A tap runs both root's Tapped handler, attached directly, and the bound
				// QuestionLabelCommand.
				questionLabelTap.Tapped += root.TapGestureRecognizer_Tapped;
				questionLabelTap.SetBinding(TapGestureRecognizer.CommandProperty, ListViewBinding("BindingContext.QuestionLabelCommand"));
				questionLabelTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				questionLabel.GestureRecognizers.Add(questionLabelTap);
				questionGrid.Children.Add(questionLabel, 2, 0);

				var answerLabel = new Label
				{
					Style = (Style)FindResource("LabelWithThemeStyle")
				};
				answerLabel.SetBinding(Label.TextProperty, "TextValue");
				// The answer text occupies row 1 only when ShowRadioAnswer is true; the comment in
				// row 2 follows ShowComment the same way.
				answerLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowRadioAnswer");
				questionGrid.Children.Add(answerLabel, 2, 1);

				var commentLabel = new Label
				{
					Style = (Style)FindResource("LabelWithThemeStyle")
				};
				commentLabel.SetBinding(Label.TextProperty, "CommentText");
				commentLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowComment");
				questionGrid.Children.Add(commentLabel, 2, 2);

				var confirmStack = new StackLayout();
				// The whole confirm area, group included, is hidden unless the item sets
				// ConfirmDefAnswer.
				confirmStack.SetBinding(VisualElement.IsVisibleProperty, "ConfirmDefAnswer");

				var confirmGroup = new BindableButtonGroup
				{
					MinimumWidth = 140
				};
				confirmGroup.SetBinding(BindableButtonGroup.RadioOrientationProperty, "RadioOrientation");
				// These properties are set with SetValue rather than bound, so every row gets the
				// same values whatever its item holds.
				confirmGroup.SetValue(BindableButtonGroup.UnansweredItemsDelimitedProperty, "0");
				confirmGroup.SetValue(BindableButtonGroup.UnansweredSelectedBackgroundColorProperty, Color.FromHex("#FFDF75"));
				confirmGroup.SetValue(BindableButtonGroup.SelectedBackgroundColorProperty, Color.FromHex("#B8E0B4"));
				confirmGroup.SetValue(BindableButtonGroup.UnselectedBackgroundColorProperty, Color.Silver);
				confirmGroup.SetValue(BindableButtonGroup.SelectedLabelColorProperty, Color.Black);
				confirmGroup.SetValue(BindableButtonGroup.UnselectedLabelColorProperty, Color.Black);
				// TwoWay mode writes the index of the button the user picks back into the item's
				// ConfirmAnswerSelIndex.
				confirmGroup.SetBinding(BindableButtonGroup.SelectedIndexProperty, new Binding("ConfirmAnswerSelIndex", BindingMode.TwoWay));
				confirmGroup.VerticalOptions = LayoutOptions.Start;
				confirmGroup.SetBinding(BindableButtonGroup.ItemsSourceProperty, "ConfirmChoices");
				confirmStack.Children.Add(confirmGroup);

				// Spanning all three columns lets the group start under the NA button instead of
				// being squeezed into the text column.
				Grid.SetColumnSpan(confirmStack, 3);
				questionGrid.Children.Add(confirmStack, 0, 3);

				itemGrid.Children.Add(questionGrid, 0, 0);

				// Status and action icons
				var iconGrid = new Grid
				{
					Padding = new Thickness(0),
					Margin = new Thickness(0)
				};
				iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				// One fixed 26-unit row with five Auto columns holds, left to right, the required,
				// failed, note, camera and quick photo icons.
				iconGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });

				var requiredButton = new ImageButton
				{
					Style = (Style)FindResource("ButtonIconStyle")
				};
				// The required icon is display-only: it has no command, takes its image from
				// Incomplete through a converter and shows only when Mandatory is true.
				requiredButton.SetBinding(ImageButton.SourceProperty,
					new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
				requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");
				iconGrid.Children.Add(requiredButton, 0, 0);

				var failedButton = new ImageButton
				{
					Style = (Style)FindResource("ButtonIconStyle")
				};
				// The failed, note and camera icons take their image file names from the item, so
				// the item decides how each icon looks.
				failedButton.SetBinding(ImageButton.SourceProperty, "FailedImageFile");
				failedButton.SetBinding(ImageButton.CommandProperty, ListViewBinding("BindingContext.GotoFailedReasonCommand"));
				failedButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				iconGrid.Children.Add(failedButton, 1, 0);

				var noteButton = new ImageButton
				{
					Style = (Style)FindResource("ButtonIconStyle")
				};
				noteButton.SetBinding(ImageButton.SourceProperty, "NoteImageFile");
				noteButton.SetBinding(ImageButton.CommandProperty, ListViewBinding("BindingContext.GotoNotesCommand"));
				noteButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				iconGrid.Children.Add(noteButton, 2, 0);

				var cameraButton = new ImageButton
				{
					Style = (Style)FindResource("ButtonIconStyle")
				};
				cameraButton.SetBinding(ImageButton.SourceProperty, "CameraImageFile");
				cameraButton.SetBinding(ImageButton.CommandProperty, ListViewBinding("BindingContext.GotoImageCommand"));
				cameraButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				iconGrid.Children.Add(cameraButton, 3, 0);

				// The quick photo icon has a fixed image, so only its command is bound.
				var quickPhotoButton = new ImageButton
				{
					Source = "cameraflash.png",
					Style = (Style)FindResource("ButtonIconStyle")
				};
				quickPhotoButton.SetBinding(ImageButton.CommandProperty, ListViewBinding("BindingContext.QuickPhotoCommand"));
				quickPhotoButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
				iconGrid.Children.Add(quickPhotoButton, 4, 0);

				itemGrid.Children.Add(iconGrid, 1, 0);

				// The nesting runs itemGrid into frameStack into the frame, the frame below the
				// header in cellStack, then cellStack into cellGrid as the cell's view.
				frameStack.Children.Add(itemGrid);
				itemFrame.Content = frameStack;
				cellStack.Children.Add(itemFrame);
				cellGrid.Children.Add(cellStack);
				cell.View = cellGrid;
				return cell;
			}

			/// <summary>
			/// Every command binding here goes through this helper, so its path is resolved against
			/// root.MainListView and not against the row item.
			/// </summary>
			private Binding ListViewBinding(string path)
			{
				return new Binding(path, source: root.MainListView);
			}

			/// <summary>
			/// Lookup order is root's resources first, then the application's, so when both hold
			/// the same key the value in root's resources wins; a null dictionary or a null
			/// Application.Current just skips that step.
			/// </summary>
			private object FindResource(string key)
			{
				if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
					return value;
				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
					return value;
				// A missing key fails loudly here instead of leaving a null style or converter in
				// place.
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}
