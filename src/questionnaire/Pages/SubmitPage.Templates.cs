/*
 * Builds cells for the submit page's question list in several variants: a read-only
 * question-and-answer cell, an entry cell with an icon bar and its editor-text twin, a
 * radio-and-comment cell, a custom-question cell with editable question text, and a fixed-height
 * spacer. Most stack a section header shown by DisplaySectionHeader, a question row, and a part
 * visible only while IsExpanded, inside a styled frame. Icons, taps and unfocused entries run
 * commands on MainListView.BindingContext with the row item as parameter. Styles come from
 * page-then-application lookups or straight from the application resources, and
 * QuestionItemTemplate.FindByName searches the name scopes of its parentValues.
 */
using System;
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Questionnaire.Core.Pages
{
    // Members of SubmitPage pieces that stay out of the build (they repeat the built ctor(), [XamlCompilation] or a
    // template loader's members), moved here as they were. The template loaders take their parentValues and root from
    // the holders SubmitContext and ParentContext. Nothing calls these builders: the XAML holds the item template.
    public partial class SubmitPage
    {
        private sealed partial class QuestionItemTemplate : SubmitContext
        {
            // from questionnaire/Pages/SubmitPage.CanvasCellLoader.cs
            private object FindByName(string name)
            {
                // With no parentValues there is nothing to search, so the lookup reports null
                // instead of throwing.
                if (parentValues == null)
                    return null;

                // Entries are tried in array order and the first name scope that knows the name
                // wins; entries that are not BindableObjects, or have no name scope, are skipped.
                // For example, if the first and second entries both register the name, the first
                // entry's element is returned.
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        var scope = NameScope.GetNameScope(bindable);
                        var found = scope?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }

                return null;
            }
        }

        private sealed partial class AnswerCellTemplate : SubmitContext
        {
        }

        private sealed partial class QuestionCellTemplate : ParentContext
        {
        }

        private sealed partial class FloatQuestionTemplate : ParentContext
        {
        }

        // from questionnaire/Pages/SubmitPage.SubmitCancelGestures.cs
        public static Guid TempSubmissionId { get; set; } = Guid.NewGuid();

        // from questionnaire/Pages/SubmitPage.QueryPropertyConstructor.cs
        #region Item template

        private DataTemplate CreateItemTemplate()
        {
            // Read-only cell: the section header, then the bold question with its answer text
            // (TextValue) beside it. Nothing is editable or bound to a command, and the frame gets
            // no border bindings, so ItemFrameStyle alone decides its look.
            return new DataTemplate(() =>
            {
                var sectionHeaderLabel = new Label
                {
                    Style = FindStyle("HeaderLabelStyle")
                };
                // Every row binds its SectionHeader text, while DisplaySectionHeader decides
                // separately whether the header stack is visible.
                sectionHeaderLabel.SetBinding(Label.TextProperty, "SectionHeader");

                var sectionHeaderLayout = new StackLayout
                {
                    Style = FindStyle("QuestionHeaderStyle")
                };
                sectionHeaderLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
                sectionHeaderLayout.Children.Add(sectionHeaderLabel);

                var questionLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold
                };
                questionLabel.SetBinding(Label.TextProperty, "Question");

                var answerLabel = new Label
                {
                    Margin = new Thickness(15, 0, 0, 0)
                };
                answerLabel.SetBinding(Label.TextProperty, "TextValue");

                var answerLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                // Question and answer share one horizontal line, the question first and the answer
                // after its 15-unit left margin.
                answerLayout.Children.Add(questionLabel);
                answerLayout.Children.Add(answerLabel);

                var contentLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Fill
                };
                contentLayout.Children.Add(sectionHeaderLayout);
                contentLayout.Children.Add(answerLayout);

                var cellGrid = new Grid
                {
                    Style = FindStyle("CellGridStyle")
                };
                cellGrid.Children.Add(contentLayout);

                var itemFrame = new Frame
                {
                    Style = FindStyle("ItemFrameStyle"),
                    Content = cellGrid
                };

                return new ViewCell
                {
                    View = itemFrame
                };
            });
        }

        /// <summary>
        /// Same search as QuestionPage.FindStyle: page resources first, then the application's. It
        /// returns null when the key is missing or the value found is not a Style, which leaves the
        /// element's default look.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;

            return null;
        }

        #endregion

        // from questionnaire/Pages/SubmitPage.CreateTemplateConstructor.cs
        private void CreateTemplate()
        {
            // Builds the entry cell template and assigns it to MainListView.ItemTemplate,
            // replacing the list's previous template; it is the only builder here that installs
            // its template itself. Every resource is read from Application.Current.Resources by
            // indexer, so page-level resources are never consulted. A missing key throws when a
            // cell is created, not when this method runs.
            var dataTemplate = new DataTemplate(() =>
            {
                var Main = new ViewCell();
                var mainFrame = new Frame();
                mainFrame.Style = (Style)Application.Current.Resources["ItemFrameStyle"];
                // Padding from FrameBorderWidth around the white main grid, with FrameBorderColor
                // as the frame background, draws a border whose width and colour each row item
                // controls.
                mainFrame.SetBinding(Frame.PaddingProperty, new Binding("FrameBorderWidth"));
                mainFrame.SetBinding(Frame.BackgroundColorProperty, new Binding("FrameBorderColor"));
                var mainGrid = new Grid();
                mainGrid.Style = (Style)Application.Current.Resources["CellGridStyle"];
                mainGrid.BackgroundColor = Color.White;

                #region SectionHeader
                var stackHeadNotes = new StackLayout();
                // The section header stack is shown only when DisplaySectionHeader is true.
                stackHeadNotes.SetBinding(StackLayout.IsVisibleProperty, "DisplaySectionHeader");
                stackHeadNotes.Style = (Style)Application.Current.Resources["QuestionHeaderStyle"];
                var lblSectionHeaderName = new Label();
                lblSectionHeaderName.SetBinding(Label.TextProperty, "SectionHeader");
                lblSectionHeaderName.Style = (Style)Application.Current.Resources["HeaderLabelStyle"];
                stackHeadNotes.Children.Add(lblSectionHeaderName);
                #endregion SectionHeader

                var PaddinggMainGrid = new Grid();

                PaddinggMainGrid.Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"];

                #region QuestionLabel
                // The converter strings give the same values as GridLength.Star and
                // GridLength.Auto: the question label takes the remaining width in column 0, and
                // the icon bar gets its natural width in column 1.
                PaddinggMainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                PaddinggMainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                var lblQuestionname = new Label();
                lblQuestionname.SetBinding(Label.TextProperty, "Question");
                lblQuestionname.FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold");
                // Tapping the question text runs QuestionLabelCommand with the row item.
                var labelTapGestureRecognizer = new TapGestureRecognizer();
                labelTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(path: "BindingContext.QuestionLabelCommand", source: MainListView));
                labelTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                lblQuestionname.GestureRecognizers.Add(labelTapGestureRecognizer);
                PaddinggMainGrid.Children.Add(lblQuestionname);
                #endregion

                var leftTappedGesturesGrid = new Grid();

                leftTappedGesturesGrid.Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"];

                // Icon bar: five content-sized columns in a single 26-unit row, holding required
                // (0), failed (1), note (2), camera (3) and N/A (4).
                leftTappedGesturesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                leftTappedGesturesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                leftTappedGesturesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                leftTappedGesturesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                leftTappedGesturesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                leftTappedGesturesGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("26") });
                #region Incompleted
                ImageButton incompleteButton = new ImageButton();
                // Added without a column, so it lands in column 0; it shows only for Mandatory
                // items and has no command.
                incompleteButton.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)Application.Current.Resources["RequiredControlIconConverter"]));
                incompleteButton.Style = (Style)Application.Current.Resources["ButtonIconStyle"];
                incompleteButton.SetBinding(ImageButton.IsVisibleProperty, "Mandatory");
                leftTappedGesturesGrid.Children.Add(incompleteButton);
                #endregion

                #region Failed
                // The remaining icons share one pattern: image from an item property, command from
                // the list's binding context, and the item as parameter. This one runs
                // GotoFailedReasonCommand.
                ImageButton failButton = new ImageButton();
                failButton.SetBinding(ImageButton.SourceProperty, "FailedImageFile");
                failButton.Style = (Style)Application.Current.Resources["ButtonIconStyle"];
                failButton.SetBinding(ImageButton.CommandProperty, new Binding(path: "BindingContext.GotoFailedReasonCommand", source: MainListView));
                failButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                leftTappedGesturesGrid.Children.Add(failButton, 1, 0);
                #endregion

                #region Note
                ImageButton noteButton = new ImageButton();
                noteButton.SetBinding(ImageButton.SourceProperty, "NoteImageFile");
                noteButton.Style = (Style)Application.Current.Resources["ButtonIconStyle"];
                noteButton.SetBinding(ImageButton.CommandProperty, new Binding(path: "BindingContext.GotoNotesCommand", source: MainListView));
                noteButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                leftTappedGesturesGrid.Children.Add(noteButton, 2, 0);
                #endregion Note

                #region Camera
                ImageButton cameraButton = new ImageButton();
                cameraButton.SetBinding(ImageButton.SourceProperty, "CameraImageFile");
                cameraButton.Style = (Style)Application.Current.Resources["ButtonIconStyle"];
                cameraButton.SetBinding(ImageButton.CommandProperty, new Binding(path: "BindingContext.GotoImageCommand", source: MainListView));
                cameraButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                leftTappedGesturesGrid.Children.Add(cameraButton, 3, 0);
                #endregion
                #region NA
                ImageButton naButton = new ImageButton();
                // The N/A image is NotApplicable converted by NAImageConverter; tapping runs
                // ChangeNACommand.
                naButton.SetBinding(ImageButton.SourceProperty, new Binding("NotApplicable", converter: (IValueConverter)Application.Current.Resources["NAImageConverter"]));
                naButton.Style = (Style)Application.Current.Resources["ButtonIconStyle"];
                naButton.SetBinding(ImageButton.CommandProperty, new Binding(path: "BindingContext.ChangeNACommand", source: MainListView));
                naButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                leftTappedGesturesGrid.Children.Add(naButton, 4, 0);

                #endregion
                // The icon bar goes into column 1, row 0 of the question row.
                PaddinggMainGrid.Children.Add(leftTappedGesturesGrid, 1, 0);
                #region BottomSep
                var stackSepLine = new StackLayout();
                // The answer entry area is visible only while the item's IsExpanded is true.
                stackSepLine.SetBinding(StackLayout.IsVisibleProperty, "IsExpanded");
                var grdSepLine = new Grid();
                grdSepLine.Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"];

                // Columns: the content-sized entry, a star column for the unit label, and a fixed
                // 40-unit column left empty.
                grdSepLine.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                grdSepLine.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                grdSepLine.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("40") });

                var entry = new Entry();

                // Two-way binding writes typing back into TextValue, and input stops at 1000
                // characters. The width comes from the item's ControlWidth because the entry's
                // column is content-sized.
                entry.SetBinding(Entry.TextProperty, new Binding("TextValue", BindingMode.TwoWay));
                entry.MaxLength = 1000;
                entry.SetBinding(VisualElement.WidthRequestProperty, new Binding(path: "ControlWidth"));
                // IsControlEnabled on the list's binding context is a single page-level flag that
                // enables or locks this entry in every row.
                entry.SetBinding(VisualElement.IsEnabledProperty, new Binding(path: "BindingContext.IsControlEnabled", source: MainListView));
                // When the entry loses focus, EntryUnfocusedCommand runs with the row item as
                // parameter; by then the two-way binding has already stored the typed text.
                var effectBehavior = new EventToCommandBehavior();
                effectBehavior.EventName = "Unfocused";
                effectBehavior.UseInputParameter = true;
                effectBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding(path: "BindingContext.EntryUnfocusedCommand", source: MainListView));
                effectBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                entry.Behaviors.Add(effectBehavior);
                grdSepLine.Children.Add(entry);
                var lblUnitOfMeasurement = new Label();
                lblUnitOfMeasurement.SetBinding(Label.TextProperty, "UnitOfMeasure");
                lblUnitOfMeasurement.FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold");
                // The bold unit label sits in column 1 with a 10-unit left and top margin.
                lblUnitOfMeasurement.Margin = new Thickness(10, 10, 0, 0);
                grdSepLine.Children.Add(lblUnitOfMeasurement, 1, 0);
                #endregion BottomSep

                stackSepLine.Children.Add(grdSepLine);

                // Row order from the top: section header, question row with icons, expandable
                // entry area.
                var rowCombined = new StackLayout();
                rowCombined.VerticalOptions = LayoutOptions.Fill;
                rowCombined.Children.Add(stackHeadNotes);
                rowCombined.Children.Add(PaddinggMainGrid);
                rowCombined.Children.Add(stackSepLine);

                mainGrid.Children.Add(rowCombined);
                mainFrame.Content = mainGrid;
                Main.View = mainFrame;
                return Main;
            });

            MainListView.ItemTemplate = dataTemplate;

        }

        // from questionnaire/Pages/SubmitPage.FindStaticResourceConstructor.cs
		private object LoadQuestionItemTemplate()
		{
			// Variant of the entry cell that reads resources through FindStaticResource. A missing
			// key yields null, and casting null to Style is allowed, so the element keeps its
			// default look instead of throwing; a found value of the wrong type still throws
			// InvalidCastException. Unlike CreateTemplate, it binds the entry to EditorText
			// instead of TextValue and has no unit label.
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

			// Tapping the question text runs QuestionLabelCommand with the row item.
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
			// Column 0 of the action grid; shown only for Mandatory items, with no command.
			Grid.SetColumn(requiredButton, 0);
			requiredButton.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)FindStaticResource("RequiredControlIconConverter")));
			requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");

			// Columns 1 to 4 follow the same order as CreateTemplate's icon bar: failed reason,
			// notes, camera, N/A.
			var failedReasonButton = CreateActionButton(1, new Binding("FailedImageFile"), "BindingContext.GotoFailedReasonCommand");
			var notesButton = CreateActionButton(2, new Binding("NoteImageFile"), "BindingContext.GotoNotesCommand");
			var imageButton = CreateActionButton(3, new Binding("CameraImageFile"), "BindingContext.GotoImageCommand");
			var notApplicableButton = CreateActionButton(4, new Binding("NotApplicable", converter: (IValueConverter)FindStaticResource("NAImageConverter")), "BindingContext.ChangeNACommand");

			// Five content-sized columns and one 26-unit row; the children land in their cells
			// through the Grid.Column values set above.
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
			// The action grid takes the Auto column 1 of questionGrid, to the right of the
			// question label.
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

			// Typing is written back to EditorText, limited to 1000 characters and enabled by
			// IsControlEnabled on the list's context; losing focus runs EntryUnfocusedCommand with
			// the item.
			var editorEntry = new Entry { MaxLength = 1000 };
			Grid.SetColumn(editorEntry, 0);
			editorEntry.SetBinding(Entry.TextProperty, "EditorText", BindingMode.TwoWay);
			editorEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsControlEnabled", source: MainListView));
			editorEntry.Behaviors.Add(unfocusedBehavior);

			// The entry takes the star column 0 and stretches, leaving column 1 empty.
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
			// Shown only while the item's IsExpanded is true.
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
			// Border width and colour come from the item and surround the white cell grid.
			frame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
			frame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");

			return new ViewCell { View = frame };
		}

		/// <summary>
		/// Builds one icon of the action grid: placed in column, image from sourceBinding, and
		/// command at commandPath on MainListView's binding context, with the row item as
		/// parameter. Any converter travels inside sourceBinding, as with the N/A icon.
		/// </summary>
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

        // from questionnaire/Pages/SubmitPage.GridCell.cs
        private object FindStaticResource(string key)
        {
            // Same search order as FindStyle but returns the raw value uncast. Callers cast it, so
            // a null from a missing key passes a reference cast, while a value of the wrong type
            // throws.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }

        // from questionnaire/Pages/SubmitPage.XamlCompilationRepeat.cs
		private static DataTemplate CreateSpacerCellTemplate()
		{
			// Every row gets the same empty frame 400 units high; the template is static and binds
			// nothing, so the item does not affect it.
			return new DataTemplate(() => new ViewCell
			{
				View = new Frame
				{
					HeightRequest = 400d
				}
			});
		}

        // from questionnaire/Pages/SubmitPage.PlatformItemSizeConstructor.cs
        void InitView()
        {
        }

        /// <summary>
        /// Wraps CreateItemCell as a factory, so a new cell is built whenever the list needs one
        /// instead of one instance being shared.
        /// </summary>
        private DataTemplate ListViewTemplate()
        {
            return new DataTemplate(CreateItemCell);
        }

        /// <summary>
        /// Radio-and-comment cell: header, question row with the icon bar, and, while expanded, a
        /// BindableButtonGroup over Choices plus a comment entry. Resources come from
        /// Application.Current.Resources by indexer, so a missing key throws when a cell is built.
        /// </summary>
        private ViewCell CreateItemCell()
        {

            var viewCell = new ViewCell();
            var frame = new Frame
            {
                Style = (Style)Application.Current.Resources["ItemFrameStyle"]
            };
            frame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
            frame.SetBinding(BackgroundColorProperty, "FrameBorderColor");

            Grid grid = new Grid
            {
                Style = (Style)Application.Current.Resources["CellGridStyle"]
                , BackgroundColor = Color.White
            };

            var contentStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill
            };
 
            var mainStackLayout = new StackLayout { 
                Orientation = StackOrientation.Vertical
            };

            // IsVisible true is only the starting value; the DisplaySectionHeader binding replaces
            // it once the cell has a binding context.
            var questionHeaderlayout = new StackLayout
            {
                IsVisible = true
                ,
                Style = (Style)Application.Current.Resources["QuestionHeaderStyle"],
            };
            questionHeaderlayout.SetBinding(IsVisibleProperty, "DisplaySectionHeader");
            var headline = new Label()
            {
                Style = (Style)Application.Current.Resources["HeaderLabelStyle"],

            };
            headline.SetBinding(Label.TextProperty, "SectionHeader");

            questionHeaderlayout.Children.Add(headline);

            mainStackLayout.Children.Add(questionHeaderlayout);

            var mainLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            var layout = new Grid() {
                Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"]
            };

            // The question row's background follows the item's QuestionBackground, independently
            // of the frame's border colour.
            layout.SetBinding(BackgroundColorProperty, "QuestionBackground");
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });


            var question = new Label()
            { FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Bold")
            };
            question.SetBinding(Label.TextProperty, "Question");
            question.SetValue(Grid.ColumnProperty, 0);

            // Tapping the question text runs QuestionLabelCommand with the row item.
            var questionTapLabelGestureRecognizer = new TapGestureRecognizer();
            questionTapLabelGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty
                , new Binding("BindingContext.QuestionLabelCommand", source: this.MainListView)) ;
            questionTapLabelGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty
                        , new Binding("."));
            question.GestureRecognizers.Add(questionTapLabelGestureRecognizer);

            layout.Children.Add(question);

            var buttonLayout = new Grid() {
                Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"]

            };
            buttonLayout.SetValue(Grid.ColumnProperty, 1);

            // Same icon bar as the entry cell: one 26-unit row and five content-sized columns,
            // with required at column 0 by default, then failed, note, camera and N/A at columns 1
            // to 4.
            buttonLayout.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("26") });
            buttonLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            buttonLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            buttonLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            buttonLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            buttonLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

            var requiredIcon = new ImageButton
            {
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
                       ,

            };

            requiredIcon.SetBinding(ImageButton.SourceProperty
                , new Binding( "Incomplete", converter:(IValueConverter)Application.Current.Resources["RequiredControlIconConverter"]));
            // Shown only for Mandatory items; the image follows Incomplete through
            // RequiredControlIconConverter, and no command is bound.
            requiredIcon.SetBinding(IsVisibleProperty, "Mandatory");
            
            buttonLayout.Children.Add(requiredIcon);

            var failedImageIcon = new ImageButton
            {
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
            };
            failedImageIcon.SetValue(Grid.ColumnProperty, 1);
            failedImageIcon.SetBinding(ImageButton.SourceProperty , "FailedImageFile");
            failedImageIcon.SetBinding(ImageButton.CommandProperty
                        , new Binding("BindingContext.GotoFailedReasonCommand", source: this.MainListView));
            failedImageIcon.SetBinding(ImageButton.CommandParameterProperty
                        , new Binding("."));
            buttonLayout.Children.Add(failedImageIcon);

            var noteImageIcon = new ImageButton
            {
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
            };
            noteImageIcon.SetValue(Grid.ColumnProperty, 2);
            noteImageIcon.SetBinding(ImageButton.SourceProperty, "NoteImageFile");
            noteImageIcon.SetBinding(ImageButton.CommandProperty
                        , new Binding("BindingContext.GotoNotesCommand", source: this.MainListView));
            noteImageIcon.SetBinding(ImageButton.CommandParameterProperty
                        , new Binding("."));
            buttonLayout.Children.Add(noteImageIcon);

            var cameraImageIcon = new ImageButton
            {
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
            };
            cameraImageIcon.SetValue(Grid.ColumnProperty, 3);
            cameraImageIcon.SetBinding(ImageButton.SourceProperty, "CameraImageFile");
            cameraImageIcon.SetBinding(ImageButton.CommandProperty
                        , new Binding("BindingContext.GotoImageCommand", source: this.MainListView));
            cameraImageIcon.SetBinding(ImageButton.CommandParameterProperty
                        , new Binding("."));
            buttonLayout.Children.Add(cameraImageIcon);


            var naImageIcon = new ImageButton
            {
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
            };
            naImageIcon.SetValue(Grid.ColumnProperty, 4);
            naImageIcon.SetBinding(ImageButton.SourceProperty, new Binding ("NotApplicable", converter:(IValueConverter)Application.Current.Resources["NAImageConverter"]));
 
            naImageIcon.SetBinding(ImageButton.CommandProperty
                        , new Binding("BindingContext.ChangeNACommand", source: this.MainListView));
            naImageIcon.SetBinding(ImageButton.CommandParameterProperty
                    , new Binding ("."));
            buttonLayout.Children.Add(naImageIcon);

            layout.Children.Add(buttonLayout);
            mainLayout.Children.Add(layout);
            mainStackLayout.Children.Add(mainLayout);
            // End of the main layout

            // Radio section
            var answerButtonLayout = new StackLayout();
            // The radio choices and the comment show only while the item's IsExpanded is true.
            answerButtonLayout.SetBinding(IsVisibleProperty, "IsExpanded");


            // Two columns (star and a fixed 40) and two Auto rows: the radio group goes in row 0,
            // column 0, and the comment area in row 1 spanning both columns.
            var answerLayout = new Grid
            {
                Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"]
            };
            answerLayout.SetValue(Grid.ColumnProperty, 1);

            answerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            answerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("40") });

            answerLayout.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            answerLayout.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

            var radioStackLayout = new StackLayout();

            // Options come from Choices, and the chosen index is two-way bound to
            // RadioButtonSelection, so picking one writes the index back to the item. The minimum
            // width is 140, and the orientation follows the item's RadioOrientation.
            var sourceRadioButton = new BindableButtonGroup() {
                MinimumWidth = 140
            };
            sourceRadioButton.SetValue(Grid.RowProperty, 0);
            sourceRadioButton.SetValue(Grid.ColumnProperty, 0);

            sourceRadioButton.SetBinding(BindableButtonGroup.RadioOrientationProperty, "RadioOrientation");
            // IsControlEnabled on the list's context enables or locks the buttons of every row at
            // once.
            sourceRadioButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsControlEnabled", source: this.MainListView));

            // Fixed background colours are set for the unanswered, failed, selected and unselected
            // states. The unanswered item list is fixed, while the failed item list comes from the
            // item's FailedValue; labels are black in both states.
            sourceRadioButton.SetValue(BindableButtonGroup.UnansweredItemsDelimitedProperty, "0");
            sourceRadioButton.SetValue(BindableButtonGroup.UnansweredSelectedBackgroundColorProperty,  Color.FromRgba(255, 223, 117, 255));

            sourceRadioButton.SetBinding(BindableButtonGroup.FailedItemsDelimitedProperty, "FailedValue");
            sourceRadioButton.SetValue(BindableButtonGroup.FailedItemSelectedBackgroundColorProperty,Color.FromRgba(255, 183, 191, 255));

            sourceRadioButton.SetValue(BindableButtonGroup.SelectedBackgroundColorProperty, Color.FromRgba(184, 224, 180, 255));
            sourceRadioButton.SetValue(BindableButtonGroup.UnselectedBackgroundColorProperty, Color.Silver);
            sourceRadioButton.SetValue(BindableButtonGroup.SelectedLabelColorProperty, Color.Black);
            sourceRadioButton.SetValue(BindableButtonGroup.UnselectedLabelColorProperty, Color.Black);

            sourceRadioButton.SetBinding(BindableButtonGroup.SelectedIndexProperty, new Binding("RadioButtonSelection", BindingMode.TwoWay));
            sourceRadioButton.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);

            sourceRadioButton.SetBinding(BindableButtonGroup.ItemsSourceProperty, "Choices");
 
            radioStackLayout.Children.Add(sourceRadioButton);
            answerLayout.Children.Add(radioStackLayout);

            // Data comment entry
            var commentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Fill
            };
            // The comment area spans both columns of row 1, under the radio group.
            commentLayout.SetValue(Grid.RowProperty, 1);
            commentLayout.SetValue(Grid.ColumnProperty, 0);
            commentLayout.SetValue(Grid.ColumnSpanProperty, 2);

            var commentStackLabel = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            var textLabel = new Label()
            {
                Text = "Comment"
            };
            commentStackLabel.Children.Add(textLabel);

            // The save icon runs EntryUnfocusedCommand with the row item, the same command that
            // fires when the comment entry loses focus.
            var clearCommentIcon = new ImageButton
            {
                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("save.png"),
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
            };
            clearCommentIcon.SetBinding(ImageButton.CommandProperty
                        , new Binding("BindingContext.EntryUnfocusedCommand", source: this.MainListView));
            clearCommentIcon.SetBinding(ImageButton.CommandParameterProperty
                        , new Binding("."));
            commentStackLabel.Children.Add(clearCommentIcon);

            commentLayout.Children.Add(commentStackLabel);

            var entry= new Entry
            {
               MaxLength = 1000
            };

            // Two-way binding to CommentText, limited to 1000 characters and enabled by the list's
            // IsControlEnabled.
            entry.SetBinding(Entry.TextProperty, new Binding ("CommentText", BindingMode.TwoWay));
            entry.SetBinding(Entry.IsEnabledProperty, new Binding("BindingContext.IsControlEnabled", source: this.MainListView));

            // Runs EntryUnfocusedCommand with the row item when the comment entry loses focus.
            Behaviors.EventToCommandBehavior behaviour = new Behaviors.EventToCommandBehavior();
            behaviour.SetValue(Core.Behaviors.EventToCommandBehavior.EventNameProperty, "Unfocused");
            behaviour.SetValue(Core.Behaviors.EventToCommandBehavior.UseInputParameterProperty, true);
            behaviour.SetBinding(Core.Behaviors.EventToCommandBehavior.CommandProperty, 
                    new Binding("BindingContext.EntryUnfocusedCommand", source: this.MainListView));
            behaviour.SetBinding(Core.Behaviors.EventToCommandBehavior.CommandParameterProperty
                    , new Binding ("."));

            entry.Behaviors.Add(behaviour);
            commentLayout.Children.Add(entry);

            answerLayout.Children.Add(commentLayout);

            answerButtonLayout.Children.Add(answerLayout);

            mainStackLayout.Children.Add(answerButtonLayout);

            contentStackLayout.Children.Add(mainStackLayout);

            grid.Children.Add(contentStackLayout);

            // Nesting from the inside out: the content stack goes in the white grid, the grid
            // becomes the frame's content, and the frame becomes the cell's view.
            frame.Content = grid; // main frame
            viewCell.View = frame;
            return viewCell;
 
        }

        // from questionnaire/Pages/SubmitPage.FindResourceConstructor.cs
        private ViewCell CreateCustomQuestionCell()
        {
            // The list is found by its registered name instead of through the MainListView field,
            // and every command and IsEnabled binding below uses it as its source.
            var listView = this.FindByName<object>("MainListView");

            var headerLabel = new Label { Style = (Style)FindResource("HeaderLabelStyle") };
            headerLabel.SetBinding(Label.TextProperty, "SectionHeader");

            var headerLayout = new StackLayout { Style = (Style)FindResource("QuestionHeaderStyle") };
            headerLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
            headerLayout.Children.Add(headerLabel);

            var questionTap = new TapGestureRecognizer();
            questionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.QuestionLabelCommand", source: listView));
            questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            // The label text is fixed, not bound; the item's own question text is edited in the
            // QuestionText entry below.
            var questionLabel = new Label
            {
                Text = "Enter your custom question",
                FontAttributes = FontAttributes.Bold
            };
            questionLabel.GestureRecognizers.Add(questionTap);

            // Required marker with a 30-unit left margin and height 24; its image follows
            // Incomplete through RequiredControlIconConverter, and it is visible only for
            // Mandatory items.
            var requiredIcon = new ImageButton
            {
                Margin = new Thickness(30, 0, 0, 0),
                Style = (Style)FindResource("ButtonIconStyle"),
                HeightRequest = 24
            };
            Grid.SetColumn(requiredIcon, 5);
            requiredIcon.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
            requiredIcon.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");

            var questionLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            questionLayout.Children.Add(questionLabel);
            questionLayout.Children.Add(requiredIcon);

            // Two entries, one for QuestionText and one for TextValue, each two-way, limited to
            // 1000 characters and enabled by IsControlEnabled. Each gets its own unfocus behavior
            // from CreateUnfocusedBehavior.
            var questionEntry = new Entry { MaxLength = 1000 };
            questionEntry.SetBinding(Entry.TextProperty, new Binding("QuestionText", BindingMode.TwoWay));
            questionEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsControlEnabled", source: listView));
            questionEntry.Behaviors.Add(CreateUnfocusedBehavior(listView));

            var answerEntry = new Entry { MaxLength = 1000 };
            answerEntry.SetBinding(Entry.TextProperty, new Binding("TextValue", BindingMode.TwoWay));
            answerEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsControlEnabled", source: listView));
            answerEntry.Behaviors.Add(CreateUnfocusedBehavior(listView));

            var expandedLayout = new StackLayout();
            // The two entries show only while IsExpanded is true.
            expandedLayout.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");
            expandedLayout.Children.Add(questionEntry);
            expandedLayout.Children.Add(answerEntry);

            var contentLayout = new StackLayout { VerticalOptions = LayoutOptions.Fill };
            contentLayout.Children.Add(headerLayout);
            contentLayout.Children.Add(questionLayout);
            contentLayout.Children.Add(expandedLayout);

            var cellGrid = new Grid
            {
                Style = (Style)FindResource("CellGridStyle"),
                BackgroundColor = Color.White
            };
            cellGrid.Children.Add(contentLayout);

            var itemFrame = new Frame
            {
                Style = (Style)FindResource("ItemFrameStyle"),
                Content = cellGrid
            };
            // Border width and colour come from the item and surround the white cell grid.
            itemFrame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
            itemFrame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");

            return new ViewCell { View = itemFrame };
        }

        /// <summary>
        /// Returns a new behavior on every call; on the entry's Unfocused event it runs
        /// EntryUnfocusedCommand from listView's binding context, passing the row item, with
        /// UseInputParameter set to true.
        /// </summary>
        private EventToCommandBehavior CreateUnfocusedBehavior(object listView)
        {
            var behavior = new EventToCommandBehavior();
            behavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
            behavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: listView));
            behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
            return behavior;
        }
    }
}
