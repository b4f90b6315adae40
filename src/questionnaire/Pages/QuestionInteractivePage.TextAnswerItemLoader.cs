/*
 * Builds the list cell for a text-answer question row in code: a section header, a framed question
 * with its text answer and confirm buttons, and a row of action icons. LoadDataTemplate creates
 * the view tree and binds each element to properties of the row's binding context. Every command
 * binding goes through the page's MainListView, so taps reach commands on the list's own binding
 * context and the row item is passed as the parameter. Styles and converters come from
 * FindResource, which searches parentValues and then the application resources, and throws when a
 * key is missing.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Questionnaire.Core.CustomControls;

namespace Questionnaire.Core.Pages
{
	public partial class QuestionInteractivePage : BasePage<ViewModels.QuestionInteractiveViewModel>
	{
		private sealed partial class TextAnswerItemTemplateLoader
		{
			internal object LoadDataTemplate ()
			{
				// The list view is looked up once, by name in root's name scope, and reused as the
				// binding Source for every command below.
				var mainListView = root.FindByName<object> ("MainListView");

				// Each path starts at mainListView and reads "BindingContext.X", so commands
				// resolve against the list's context rather than the row item the cell inherits.
				// For example, ListViewCommand("BindingContext.ChangeNACommand") reads
				// mainListView.BindingContext.ChangeNACommand.
				Binding ListViewCommand (string path) => new Binding (path, source: mainListView);

				var cell = new ViewCell ();

				var cellGrid = new Grid ();
				// FindResource throws KeyNotFoundException if the key is missing, so a missing
				// resource fails while the cell is built. A resource of another type fails at this
				// cast with InvalidCastException.
				cellGrid.Style = (Style)FindResource ("CellGridStyle");
				cellGrid.BackgroundColor = Color.White;

				var cellContent = new StackLayout ();
				cellContent.VerticalOptions = LayoutOptions.Fill;
				cellContent.Padding = new Thickness (0);

				var sectionHeader = new Grid ();
				sectionHeader.Style = (Style)FindResource ("QuestionHeaderStyle");
				// The header appears only for rows whose DisplaySectionHeader is true, and its
				// background comes from SectionNA through a converter.
				sectionHeader.SetBinding (VisualElement.IsVisibleProperty, "DisplaySectionHeader");
				sectionHeader.SetBinding (VisualElement.BackgroundColorProperty, new Binding ("SectionNA", converter: (IValueConverter)FindResource ("SectionNABGColorConverter")));
				// The label takes the remaining width in column 0, and the NA and edit buttons
				// keep their natural widths in columns 1 and 2.
				sectionHeader.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
				sectionHeader.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
				sectionHeader.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

				var sectionLabel = new Label ();
				Grid.SetColumn (sectionLabel, 0);
				sectionLabel.SetBinding (Label.TextProperty, "SectionHeader");
				sectionLabel.Style = (Style)FindResource ("HeaderLabelStyle");
				sectionLabel.BackgroundColor = Color.Transparent;
				sectionLabel.Padding = new Thickness (0, 3, 0, 0);
				var sectionLabelTap = new TapGestureRecognizer ();
				sectionLabelTap.SetBinding (TapGestureRecognizer.CommandProperty, ListViewCommand ("BindingContext.SectionLabelCommand"));
				// Binding to "." passes the row item itself, so the command knows which row's
				// section was tapped.
				sectionLabelTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
				sectionLabel.GestureRecognizers.Add (sectionLabelTap);
				sectionHeader.Children.Add (sectionLabel);

				var sectionNAButton = new ImageButton ();
				Grid.SetColumn (sectionNAButton, 1);
				sectionNAButton.SetBinding (ImageButton.SourceProperty, new Binding ("SectionNA", converter: (IValueConverter)FindResource ("NAImageConverter")));
				sectionNAButton.Style = (Style)FindResource ("ButtonIconStyle");
				sectionNAButton.SetBinding (ImageButton.CommandProperty, ListViewCommand ("BindingContext.ChangeSectionNACommand"));
				sectionNAButton.SetBinding (ImageButton.CommandParameterProperty, new Binding ("."));
				sectionHeader.Children.Add (sectionNAButton);

				var editSectionButton = new ImageButton ();
				Grid.SetColumn (editSectionButton, 2);
				// This icon is a fixed file rather than bound, so it looks the same on every row.
				editSectionButton.Source = ImageSource.FromFile ("edit.png");
				editSectionButton.Style = (Style)FindResource ("ButtonIconStyle");
				editSectionButton.SetBinding (ImageButton.CommandProperty, ListViewCommand ("BindingContext.EditSectionCommand"));
				editSectionButton.SetBinding (ImageButton.CommandParameterProperty, new Binding ("."));
				sectionHeader.Children.Add (editSectionButton);

				cellContent.Children.Add (sectionHeader);

				var itemFrame = new Frame ();
				itemFrame.Style = (Style)FindResource ("ItemFrameStyle");
				// The frame's padding and background form a coloured border of width
				// FrameBorderWidth around the white itemContent set below.
				itemFrame.SetBinding (Layout.PaddingProperty, "FrameBorderWidth");
				itemFrame.SetBinding (VisualElement.BackgroundColorProperty, "FrameBorderColor");
				itemFrame.SetBinding (VisualElement.IsVisibleProperty, "ShowSection");

				var itemContent = new StackLayout ();
				itemContent.Margin = new Thickness (0);
				itemContent.Padding = new Thickness (0);
				itemContent.BackgroundColor = Color.White;

				// Column 0 holds the question and stretches, and column 1 holds the action icons
				// at their natural width. Both children are placed in row 0, the default row.
				var itemGrid = new Grid ();
				itemGrid.Margin = new Thickness (0);
				itemGrid.Padding = new Thickness (0);
				itemGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
				itemGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
				itemGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				itemGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

				var questionGrid = new Grid ();
				Grid.SetColumn (questionGrid, 0);
				questionGrid.Padding = new Thickness (0);
				questionGrid.Margin = new Thickness (0);
				questionGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				questionGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				questionGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				questionGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
				// The question grid has three columns: the NA button at its own width, a fixed
				// 8-unit strip for questionBar, then the question text filling the rest. Its rows
				// hold, in order, the question, the text answer and the confirm buttons.
				questionGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (8) });
				questionGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });

				var naButton = new ImageButton ();
				Grid.SetRow (naButton, 0);
				Grid.SetColumn (naButton, 0);
				// The NA icon reflects the row's NotApplicable value through NAImageConverter, and
				// tapping it sends the row to ChangeNACommand.
				naButton.SetBinding (ImageButton.SourceProperty, new Binding ("NotApplicable", converter: (IValueConverter)FindResource ("NAImageConverter")));
				naButton.Style = (Style)FindResource ("ButtonIcon28Style");
				naButton.SetBinding (ImageButton.CommandProperty, ListViewCommand ("BindingContext.ChangeNACommand"));
				naButton.SetBinding (ImageButton.CommandParameterProperty, new Binding ("."));
				naButton.VerticalOptions = LayoutOptions.Start;
				questionGrid.Children.Add (naButton);

				var questionBar = new StackLayout ();
				Grid.SetRow (questionBar, 0);
				Grid.SetColumn (questionBar, 1);
				questionBar.SetBinding (VisualElement.BackgroundColorProperty, "QuestionBarBackground");
				questionGrid.Children.Add (questionBar);

				var questionLabel = new Label ();
				Grid.SetRow (questionLabel, 0);
				Grid.SetColumn (questionLabel, 2);
				questionLabel.SetBinding (Label.TextProperty, "Question");
				questionLabel.Style = (Style)FindResource ("LabelWithThemeStyle");
				var questionLabelTap = new TapGestureRecognizer ();
				// A tap on the question label raises the page's TapGestureRecognizer_Tapped
				// handler and also runs the bound QuestionLabelCommand.
				questionLabelTap.Tapped += root.TapGestureRecognizer_Tapped;
				questionLabelTap.SetBinding (TapGestureRecognizer.CommandProperty, ListViewCommand ("BindingContext.QuestionLabelCommand"));
				questionLabelTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
				questionLabel.GestureRecognizers.Add (questionLabelTap);
				questionGrid.Children.Add (questionLabel);

				var textAnswer = new StackLayout ();
				Grid.SetRow (textAnswer, 1);
				Grid.SetColumn (textAnswer, 2);
				textAnswer.Orientation = StackOrientation.Horizontal;
				// ShowTextAnswer hides the whole horizontal container. The same flag is also bound
				// on each label inside it.
				textAnswer.SetBinding (VisualElement.IsVisibleProperty, "ShowTextAnswer");

				var textValueLabel = new Label ();
				textValueLabel.SetBinding (Label.TextProperty, "TextValue");
				textValueLabel.Style = (Style)FindResource ("LabelWithThemeStyle");
				textValueLabel.SetBinding (VisualElement.IsVisibleProperty, "ShowTextAnswer");
				textAnswer.Children.Add (textValueLabel);

				var unitLabel = new Label ();
				unitLabel.SetBinding (Label.TextProperty, "UnitOfMeasure");
				unitLabel.Style = (Style)FindResource ("LabelWithThemeStyle");
				unitLabel.SetBinding (VisualElement.IsVisibleProperty, "ShowTextAnswer");
				textAnswer.Children.Add (unitLabel);

				questionGrid.Children.Add (textAnswer);

				var confirmLayout = new StackLayout ();
				Grid.SetRow (confirmLayout, 2);
				Grid.SetColumn (confirmLayout, 0);
				// Spanning all three columns lets the confirm buttons start under the NA button
				// instead of only under the question text.
				Grid.SetColumnSpan (confirmLayout, 3);
				confirmLayout.SetBinding (VisualElement.IsVisibleProperty, "ConfirmDefAnswer");

				var confirmButtons = new BindableButtonGroup ();
				confirmButtons.SetBinding (BindableButtonGroup.RadioOrientationProperty, "RadioOrientation");
				confirmButtons.MinimumWidth = 140;
				confirmButtons.SetValue (BindableButtonGroup.UnansweredItemsDelimitedProperty, "0");
				// These colours are fixed RGB values set directly, not taken from resources, so
				// changing them means editing this code.
				confirmButtons.SetValue (BindableButtonGroup.UnansweredSelectedBackgroundColorProperty, Color.FromRgb (255, 223, 117));
				confirmButtons.SetValue (BindableButtonGroup.SelectedBackgroundColorProperty, Color.FromRgb (184, 224, 180));
				confirmButtons.SetValue (BindableButtonGroup.UnselectedBackgroundColorProperty, Color.Silver);
				confirmButtons.SetValue (BindableButtonGroup.SelectedLabelColorProperty, Color.Black);
				confirmButtons.SetValue (BindableButtonGroup.UnselectedLabelColorProperty, Color.Black);
				// TwoWay mode writes the user's pick back to ConfirmAnswerSelIndex on the row
				// item, and the options come from ConfirmChoices.
				confirmButtons.SetBinding (BindableButtonGroup.SelectedIndexProperty, new Binding ("ConfirmAnswerSelIndex", BindingMode.TwoWay));
				confirmButtons.VerticalOptions = LayoutOptions.Start;
				confirmButtons.SetBinding (BindableButtonGroup.ItemsSourceProperty, "ConfirmChoices");
				confirmLayout.Children.Add (confirmButtons);

				questionGrid.Children.Add (confirmLayout);

				itemGrid.Children.Add (questionGrid);

				// There are five auto-width columns in one row fixed at 26 units high. The icons
				// sit left to right as required, failed, note, camera and quick photo.
				var actionGrid = new Grid ();
				Grid.SetColumn (actionGrid, 1);
				actionGrid.Padding = new Thickness (0);
				actionGrid.Margin = new Thickness (0);
				actionGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
				actionGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
				actionGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
				actionGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
				actionGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
				actionGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (26) });

				var requiredButton = new ImageButton ();
				Grid.SetColumn (requiredButton, 0);
				// The required icon changes with Incomplete and is shown only when Mandatory is
				// true. It has no command bound, unlike the other icons.
				requiredButton.SetBinding (ImageButton.SourceProperty, new Binding ("Incomplete", converter: (IValueConverter)FindResource ("RequiredControlIconConverter")));
				requiredButton.Style = (Style)FindResource ("ButtonIconStyle");
				requiredButton.SetBinding (VisualElement.IsVisibleProperty, "Mandatory");
				actionGrid.Children.Add (requiredButton);

				var failedButton = new ImageButton ();
				Grid.SetColumn (failedButton, 1);
				// The failed, note and camera icons take their images from string file names on
				// the row item, so the view model can swap icons per row.
				failedButton.SetBinding (ImageButton.SourceProperty, "FailedImageFile");
				failedButton.Style = (Style)FindResource ("ButtonIconStyle");
				failedButton.SetBinding (ImageButton.CommandProperty, ListViewCommand ("BindingContext.GotoFailedReasonCommand"));
				failedButton.SetBinding (ImageButton.CommandParameterProperty, new Binding ("."));
				actionGrid.Children.Add (failedButton);

				var noteButton = new ImageButton ();
				Grid.SetColumn (noteButton, 2);
				noteButton.SetBinding (ImageButton.SourceProperty, "NoteImageFile");
				noteButton.Style = (Style)FindResource ("ButtonIconStyle");
				noteButton.SetBinding (ImageButton.CommandProperty, ListViewCommand ("BindingContext.GotoNotesCommand"));
				noteButton.SetBinding (ImageButton.CommandParameterProperty, new Binding ("."));
				actionGrid.Children.Add (noteButton);

				var cameraButton = new ImageButton ();
				Grid.SetColumn (cameraButton, 3);
				cameraButton.SetBinding (ImageButton.SourceProperty, "CameraImageFile");
				cameraButton.Style = (Style)FindResource ("ButtonIconStyle");
				cameraButton.SetBinding (ImageButton.CommandProperty, ListViewCommand ("BindingContext.GotoImageCommand"));
				cameraButton.SetBinding (ImageButton.CommandParameterProperty, new Binding ("."));
				actionGrid.Children.Add (cameraButton);

				var quickPhotoButton = new ImageButton ();
				Grid.SetColumn (quickPhotoButton, 4);
				// The quick-photo icon is fixed like the edit icon, and it sends the row item to
				// QuickPhotoCommand.
				quickPhotoButton.Source = ImageSource.FromFile ("cameraflash.png");
				quickPhotoButton.Style = (Style)FindResource ("ButtonIconStyle");
				quickPhotoButton.SetBinding (ImageButton.CommandProperty, ListViewCommand ("BindingContext.QuickPhotoCommand"));
				quickPhotoButton.SetBinding (ImageButton.CommandParameterProperty, new Binding ("."));
				actionGrid.Children.Add (quickPhotoButton);

				itemGrid.Children.Add (actionGrid);

				// Assembly runs from the inside out: the item grid goes into its white content,
				// then the frame, then the cell content and grid. The cell's View is set last and
				// the new cell is returned.
				itemContent.Children.Add (itemGrid);
				itemFrame.Content = itemContent;
				cellContent.Children.Add (itemFrame);
				cellGrid.Children.Add (cellContent);
				cell.View = cellGrid;
				return cell;
			}

			/// <summary>
			/// This method follows StaticResource-style lookup. It walks parentValues in order,
			/// skips entries that are not VisualElements or have no Resources, and returns the
			/// first match. For example, if two parents both define "CellGridStyle", the one
			/// earlier in parentValues wins.
			/// </summary>
			object FindResource (string key)
			{
				foreach (var parent in parentValues) {
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out var value))
						return value;
				}
				// The application dictionary is the fallback, searched only after every parent
				// misses. A null Application.Current skips this step and goes straight to the
				// exception.
				if (Application.Current != null && Application.Current.Resources.TryGetValue (key, out var appValue))
					return appValue;
				// The message names the missing key, so a typo in any FindResource call above
				// shows up here while the cell is being built.
				throw new KeyNotFoundException ($"StaticResource not found for key {key}");
			}
		}
	}
}
