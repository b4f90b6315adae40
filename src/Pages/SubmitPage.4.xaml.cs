using Questionnaire.Core.Behaviors;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
	public partial class SubmitPage : BasePage<SubmitViewModel>
	{
		public SubmitPage()
		{
			InitializeComponent();
		}

		private object LoadQuestionItemTemplate()
		{
			var sectionHeaderLabel = new Label
			{
				Style = (Style)FindStaticResource("HeaderLabelStyle")
			};
			sectionHeaderLabel.SetBinding(Label.TextProperty, "SectionHeader");

			var sectionHeader = new StackLayout
			{
				Style = (Style)FindStaticResource("QuestionHeaderStyle"),
				Children = { sectionHeaderLabel }
			};
			sectionHeader.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");

			var questionTap = new TapGestureRecognizer();
			questionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.QuestionLabelCommand", source: MainListView));
			questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

			var questionLabel = new Label { FontAttributes = FontAttributes.Bold };
			Grid.SetColumn(questionLabel, 0);
			questionLabel.SetBinding(Label.TextProperty, "Question");
			questionLabel.GestureRecognizers.Add(questionTap);

			var requiredButton = new ImageButton
			{
				Style = (Style)FindStaticResource("ButtonIconStyle")
			};
			Grid.SetColumn(requiredButton, 0);
			requiredButton.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)FindStaticResource("RequiredControlIconConverter")));
			requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");

			var failedReasonButton = CreateActionButton(1, new Binding("FailedImageFile"), "BindingContext.GotoFailedReasonCommand");
			var notesButton = CreateActionButton(2, new Binding("NoteImageFile"), "BindingContext.GotoNotesCommand");
			var imageButton = CreateActionButton(3, new Binding("CameraImageFile"), "BindingContext.GotoImageCommand");
			var notApplicableButton = CreateActionButton(4, new Binding("NotApplicable", converter: (IValueConverter)FindStaticResource("NAImageConverter")), "BindingContext.ChangeNACommand");

			var actionGrid = new Grid
			{
				Style = (Style)FindStaticResource("NoPaddingCellGridStyle"),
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
				},
				Children = { requiredButton, failedReasonButton, notesButton, imageButton, notApplicableButton }
			};
			Grid.SetColumn(actionGrid, 1);

			var questionGrid = new Grid
			{
				Style = (Style)FindStaticResource("NoPaddingCellGridStyle"),
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				},
				Children = { questionLabel, actionGrid }
			};

			var unfocusedBehavior = new EventToCommandBehavior();
			unfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
			unfocusedBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
			unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
			unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));

			var editorEntry = new Entry { MaxLength = 1000 };
			Grid.SetColumn(editorEntry, 0);
			editorEntry.SetBinding(Entry.TextProperty, "EditorText", BindingMode.TwoWay);
			editorEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsControlEnabled", source: MainListView));
			editorEntry.Behaviors.Add(unfocusedBehavior);

			var editorGrid = new Grid
			{
				Style = (Style)FindStaticResource("NoPaddingCellGridStyle"),
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				},
				Children = { editorEntry }
			};

			var editorLayout = new StackLayout
			{
				Children = { editorGrid }
			};
			editorLayout.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");

			var cellLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Fill,
				Children = { sectionHeader, questionGrid, editorLayout }
			};

			var cellGrid = new Grid
			{
				Style = (Style)FindStaticResource("CellGridStyle"),
				BackgroundColor = Color.White,
				Children = { cellLayout }
			};

			var frame = new Frame
			{
				Style = (Style)FindStaticResource("ItemFrameStyle"),
				Content = cellGrid
			};
			frame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
			frame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");

			return new ViewCell { View = frame };
		}

		private ImageButton CreateActionButton(int column, Binding sourceBinding, string commandPath)
		{
			var button = new ImageButton
			{
				Style = (Style)FindStaticResource("ButtonIconStyle")
			};
			Grid.SetColumn(button, column);
			button.SetBinding(ImageButton.SourceProperty, sourceBinding);
			button.SetBinding(ImageButton.CommandProperty, new Binding(commandPath, source: MainListView));
			button.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
			return button;
		}

		private object FindStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
