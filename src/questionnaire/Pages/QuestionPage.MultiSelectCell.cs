/*
 * Builds, in code, the list cell that shows one questionnaire question with a multi-select answer.
 * GetStaticResource finds named styles and converters, and LoadDataTemplate creates a new control
 * tree for each cell. Display values bind to the cell's own item. Commands bind to the view model
 * held in MainListView's BindingContext, and each passes the item itself as its parameter, so the
 * page view model knows which question the user acted on. The tree nests as follows: a section
 * header, then a framed question row with status icons, then an answer row with a text entry and a
 * dropdown button.
 */
using Xamarin.Forms;
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        /// <summary>
        /// Looks in the page's own resource dictionary first, so a page-level key hides an
        /// application-level key with the same name. If the page has no dictionary or lacks the
        /// key, the application dictionary's indexer is read directly, with no TryGetValue check.
        /// Callers cast the result to Style or IValueConverter, so a resource of the wrong type
        /// fails at that cast.
        /// </summary>
        private object GetStaticResource(string key)
        {
            // The null check is needed because a page with no resources declared may have a null
            // Resources property.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Creates a new set of controls on every call, so cells never share views. The object
        /// return type matches the Func&lt;object&gt; that a Xamarin.Forms DataTemplate takes, and
        /// the actual object returned is a ViewCell whose View is cellGrid. Nesting: cellGrid, then
        /// cellStack, which holds the section header and then the frame. The frame holds
        /// frameStack, which holds questionGrid and then answerSection.
        /// </summary>
        private object LoadDataTemplate()
        {
            var cellGrid = new Grid
            {
                Style = (Style)GetStaticResource("CellGridStyle"),
                BackgroundColor = Color.White
            };

            var cellStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0)
            };

            // Only column 0 gets a child (the header label). The converter turns "*" into a
            // one-star proportional width and "Auto" into a width sized to the content.
            var questionListSectionHeaderGrid = new Grid
            {
                Style = (Style)GetStaticResource("QuestionHeaderStyle"),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                }
            };
            questionListSectionHeaderGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
            // SectionNA is passed through a converter to set the header colour, so a
            // not-applicable section can be shown in a different colour.
            questionListSectionHeaderGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SectionNA", converter: (IValueConverter)GetStaticResource("SectionNABGColorConverter")));

            var sectionHeaderLabel = new Label
            {
                Style = (Style)GetStaticResource("HeaderLabelStyle"),
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 3, 0, 0)
            };
            Grid.SetColumn(sectionHeaderLabel, 0);
            sectionHeaderLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));

            questionListSectionHeaderGrid.Children.Add(sectionHeaderLabel);
            cellStack.Children.Add(questionListSectionHeaderGrid);

            var frame = new Frame
            {
                Style = (Style)GetStaticResource("ItemFrameStyle")
            };
            // The frame's padding and background make a border. frameStack is white, so only the
            // padded strip of the frame's bound colour shows around it. For example, a
            // FrameBorderWidth of 2 gives a 2-unit coloured edge.
            frame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
            frame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));
            // When ShowSection is false, the whole question body is hidden and only the section
            // header above it can stay visible.
            frame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSection"));

            var frameStack = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = Color.White
            };

            // Column 0 is star-sized and holds the question text block. Column 1 is Auto and holds
            // the icon strip, so the icons keep their natural width and the text takes the
            // remaining space. Both children sit in row 0 by default.
            var questionGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")},
                    new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                    new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                }
            };

            // Column 0 is Auto, for the not-applicable button. Column 1 is fixed at 8 units, for
            // the coloured question bar. Column 2 is star, for the text. The question goes in row
            // 0 and the read-only answer in row 1.
            var questionListLayout = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                RowDefinitions =
                {
                    new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                    new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                    new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                    new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("8")},
                    new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")}
                }
            };
            Grid.SetColumn(questionListLayout, 0);

            // VerticalOptions Start keeps the button at the top of row 0 when the question text
            // wraps onto several lines.
            var na = new ImageButton
            {
                Style = (Style)GetStaticResource("ButtonIcon28Style"),
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(na, 0);
            Grid.SetColumn(na, 0);
            na.SetBinding(ImageButton.SourceProperty, new Binding("NotApplicable", converter: (IValueConverter)GetStaticResource("NAImageConverter")));
            // The binding source is MainListView, so the path BindingContext.ChangeNACommand
            // resolves on the page view model and not on the cell's item. The "." parameter then
            // hands the item itself to that command. The same pattern is used for every command in
            // this cell.
            na.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ChangeNACommand", source: MainListView));
            na.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

            questionListLayout.Children.Add(na);

            // The bar has no content. It is a strip whose width comes from the fixed 8-unit column
            // and whose colour comes from QuestionBarBackground.
            var questionBar = new StackLayout();
            Grid.SetRow(questionBar, 0);
            Grid.SetColumn(questionBar, 1);
            questionBar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("QuestionBarBackground"));

            questionListLayout.Children.Add(questionBar);

            var questionText = new Label
            {
                Style = (Style)GetStaticResource("LabelWithThemeStyle")
            };
            Grid.SetRow(questionText, 0);
            Grid.SetColumn(questionText, 2);
            questionText.SetBinding(Label.TextProperty, new Binding("Question"));

            // Tapping the question label runs QuestionLabelCommand. Labels have no command of
            // their own, so a gesture recognizer is needed.
            var questionTap = new TapGestureRecognizer();
            questionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.QuestionLabelCommand", source: MainListView));
            questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            questionText.GestureRecognizers.Add(questionTap);

            questionListLayout.Children.Add(questionText);

            var answerText = new Label
            {
                Style = (Style)GetStaticResource("LabelWithThemeStyle")
            };
            Grid.SetRow(answerText, 1);
            Grid.SetColumn(answerText, 2);
            // This binds the same EditorTextReadOnly property that the entry below edits two-way.
            // Text typed there therefore also appears here whenever ShowEditorAnswer is true.
            answerText.SetBinding(Label.TextProperty, new Binding("EditorTextReadOnly"));
            answerText.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowEditorAnswer"));

            questionListLayout.Children.Add(answerText);

            questionGrid.Children.Add(questionListLayout);

            // A single row fixed at 26 units high, with five Auto columns holding, in order: the
            // required icon, the failed-reason icon, the note icon, the image icon and the
            // quick-photo icon.
            var errorFilledGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),

                RowDefinitions =
                {
                    new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("26")},
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                    new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                    new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                    new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                    new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")}
                }
            };
            Grid.SetColumn(errorFilledGrid, 1);

            var requiredIcon = new ImageButton
            {
                Style = (Style)GetStaticResource("ButtonIconStyle")
            };
            Grid.SetColumn(requiredIcon, 0);
            // The icon image follows Incomplete through a converter, but the icon is shown only
            // for Mandatory questions, so optional questions never show a required marker.
            requiredIcon.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)GetStaticResource("RequiredControlIconConverter")));
            requiredIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mandatory"));

            errorFilledGrid.Children.Add(requiredIcon);

            var failedReasonButton = new ImageButton
            {
                Style = (Style)GetStaticResource("ButtonIconStyle")
            };
            Grid.SetColumn(failedReasonButton, 1);
            failedReasonButton.SetBinding(ImageButton.SourceProperty, new Binding("FailedImageFile"));
            failedReasonButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoFailedReasonCommand", source: MainListView));
            failedReasonButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

            errorFilledGrid.Children.Add(failedReasonButton);

            var noteImage = new ImageButton
            {
                Style = (Style)GetStaticResource("ButtonIconStyle")
            };
            Grid.SetColumn(noteImage, 2);
            noteImage.SetBinding(ImageButton.SourceProperty, new Binding("NoteImageFile"));
            noteImage.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoNotesCommand", source: MainListView));
            noteImage.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

            errorFilledGrid.Children.Add(noteImage);

            var imageImage = new ImageButton
            {
                Style = (Style)GetStaticResource("ButtonIconStyle")
            };
            Grid.SetColumn(imageImage, 3);
            imageImage.SetBinding(ImageButton.SourceProperty, new Binding("CameraImageFile"));
            imageImage.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoImageCommand", source: MainListView));
            imageImage.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

            errorFilledGrid.Children.Add(imageImage);

            // Unlike the other icons, this source is a fixed image file, not a binding. It stays
            // the same whatever the item's state is.
            var quickImage = new ImageButton
            {
                Style = (Style)GetStaticResource("ButtonIconStyle"),
                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("cameraflash.png")
            };
            Grid.SetColumn(quickImage, 4);
            quickImage.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.QuickPhotoCommand", source: MainListView));
            quickImage.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

            errorFilledGrid.Children.Add(quickImage);

            questionGrid.Children.Add(errorFilledGrid);
            frameStack.Children.Add(questionGrid);

            var answerSection = new StackLayout();
            // The whole answer row, both the entry and the dropdown, is hidden or shown together
            // through ShowAnswerSection.
            answerSection.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowAnswerSection"));

            var questionAnswerLayout = new Grid
            {
                Style = (Style)GetStaticResource("NoPaddingCellGridStyle"),
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")},
                    new ColumnDefinition {Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                }
            };

            // MaxLength caps typed input at 1000 characters. Enablement comes from the page view
            // model's IsControlEnabled and not from the item, so every cell's entry is enabled or
            // disabled together.
            var editorText = new CustomEntry
            {
                Style = (Style)GetStaticResource("EntryWithThemeStyle2"),
                MaxLength = 1000
            };
            Grid.SetColumn(editorText, 0);
            editorText.SetBinding(Entry.TextProperty, new Binding("EditorTextReadOnly", BindingMode.TwoWay));
            editorText.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsControlEnabled", source: MainListView));

            // The Unfocused event is routed to the page's EntryUnfocusedCommand through the
            // behavior. The command and parameter are bound like the buttons' commands, with the
            // item as the parameter.
            var unfocusedBehavior = new EventToCommandBehavior();
            unfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
            unfocusedBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
            unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
            unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
            editorText.Behaviors.Add(unfocusedBehavior);

            questionAnswerLayout.Children.Add(editorText);

            // The 50-unit right margin keeps the dropdown away from the cell's right edge.
            var buttonStack = new StackLayout
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 0, 50, 0)
            };
            Grid.SetRow(buttonStack, 0);
            Grid.SetColumn(buttonStack, 1);

            // A light gray stack with 1 unit of padding around the white button draws a 1-unit
            // gray border around the 34 by 36 dropdown icon.
            var dropdownBorderStack = new StackLayout
            {
                BackgroundColor = Color.LightGray,
                Padding = 1
            };

            var dropdownButton = new ImageButton
            {
                Style = (Style)GetStaticResource("ButtonIconStyle"),
                BackgroundColor = Color.White,
                HeightRequest = 34,
                WidthRequest = 36,
                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("dropdown.png")
            };
            // Tapping the dropdown runs ShowMultiSelectCommand on the page view model for this
            // item. This is the cell's way of opening the multi-select choice.
            dropdownButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ShowMultiSelectCommand", source: MainListView));
            dropdownButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

            dropdownBorderStack.Children.Add(dropdownButton);
            buttonStack.Children.Add(dropdownBorderStack);

            questionAnswerLayout.Children.Add(buttonStack);

            answerSection.Children.Add(questionAnswerLayout);
            frameStack.Children.Add(answerSection);

            // The tree is joined from the inside out here: the frame gets its content, the frame
            // goes into the cell stack, and the stack goes into the outer grid.
            frame.Content = frameStack;
            cellStack.Children.Add(frame);
            cellGrid.Children.Add(cellStack);

            return new ViewCell
            {
                View = cellGrid
            };
        }
    }
}
