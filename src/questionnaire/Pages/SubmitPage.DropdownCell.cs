/*
 * Builds, in code, the list cell for a questionnaire question whose answer is picked from a
 * dropdown rather than typed. The cell stacks an optional section header, a question row with a
 * bold label and a strip of status icon buttons, and a collapsible detail area with the read-only
 * answer, a dropdown button and a comment entry. Item values bind to the row's own binding
 * context. The commands bind through MainListView's BindingContext, so the page view model gets
 * the row item as the parameter. Styles and converters are looked up with FindResource, which
 * checks page resources before application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SignaturePad.Forms;

using Questionnaire.Core.Behaviors;
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
        /// <summary>
        /// Each call returns a new ViewCell with its own control tree, so the list can use this as
        /// a template and give every row separate controls.
        /// </summary>
        private ViewCell CreateQuestionItemCell()
        {
            // The command path is resolved against MainListView, so a path such as
            // "BindingContext.GotoNotesCommand" reaches the page view model. The parameter binding
            // "." passes the row's own item, which tells the shared command which question was
            // tapped.
            ImageButton CreateIconButton(string commandPath)
            {
                var button = new ImageButton
                {
                    Style = (Style)FindResource("ButtonIconStyle")
                };
                button.SetBinding(ImageButton.CommandProperty, new Binding(commandPath, source: MainListView));
                button.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                return button;
            }

            // Section header
            var sectionHeaderLabel = new Label
            {
                Style = (Style)FindResource("HeaderLabelStyle")
            };
            // The header text binds to the row item, so consecutive rows can carry different
            // section titles.
            sectionHeaderLabel.SetBinding(Label.TextProperty, "SectionHeader");

            var sectionHeaderLayout = new StackLayout
            {
                Style = (Style)FindResource("QuestionHeaderStyle")
            };
            // The header layout shows only while the item's DisplaySectionHeader is true, so rows
            // without the flag show no section title.
            sectionHeaderLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
            sectionHeaderLayout.Children.Add(sectionHeaderLabel);

            // Question text
            var questionTap = new TapGestureRecognizer();
            // The tap recognizer is bound like the icon buttons: the command comes from the page
            // view model and the parameter is the row item.
            questionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.QuestionLabelCommand", source: MainListView));
            questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var questionLabel = new Label
            {
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(questionLabel, 0);
            questionLabel.SetBinding(Label.TextProperty, "Question");
            questionLabel.GestureRecognizers.Add(questionTap);

            // Status icons
            var requiredButton = new ImageButton
            {
                Style = (Style)FindResource("ButtonIconStyle")
            };
            // The required icon takes column 0 of the icon strip and shows only for Mandatory
            // items. A converter chooses its image from the item's Incomplete value. It is built
            // directly, not with CreateIconButton, so it has no command.
            Grid.SetColumn(requiredButton, 0);
            requiredButton.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
            requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");

            // The failed-reason, notes, camera and not-applicable buttons go into columns 1 to 4,
            // each with its image bound to the item. The N/A image is chosen by a converter from
            // NotApplicable.
            var failedReasonButton = CreateIconButton("BindingContext.GotoFailedReasonCommand");
            Grid.SetColumn(failedReasonButton, 1);
            failedReasonButton.SetBinding(ImageButton.SourceProperty, "FailedImageFile");

            var notesButton = CreateIconButton("BindingContext.GotoNotesCommand");
            Grid.SetColumn(notesButton, 2);
            notesButton.SetBinding(ImageButton.SourceProperty, "NoteImageFile");

            var imageButton = CreateIconButton("BindingContext.GotoImageCommand");
            Grid.SetColumn(imageButton, 3);
            imageButton.SetBinding(ImageButton.SourceProperty, "CameraImageFile");

            var notApplicableButton = CreateIconButton("BindingContext.ChangeNACommand");
            Grid.SetColumn(notApplicableButton, 4);
            notApplicableButton.SetBinding(ImageButton.SourceProperty, new Binding("NotApplicable", converter: (IValueConverter)FindResource("NAImageConverter")));

            var iconGrid = new Grid
            {
                Style = (Style)FindResource("NoPaddingCellGridStyle")
            };
            // The icon strip sits in column 1 of questionGrid. It has five Auto columns, one per
            // icon in the order set above, and a fixed row height of 26.
            Grid.SetColumn(iconGrid, 1);
            iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            iconGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });
            iconGrid.Children.Add(requiredButton);
            iconGrid.Children.Add(failedReasonButton);
            iconGrid.Children.Add(notesButton);
            iconGrid.Children.Add(imageButton);
            iconGrid.Children.Add(notApplicableButton);

            var questionGrid = new Grid
            {
                Style = (Style)FindResource("NoPaddingCellGridStyle")
            };
            questionGrid.SetBinding(VisualElement.BackgroundColorProperty, "QuestionBackground");
            // A Star column followed by an Auto column lets the question text take the width the
            // icon strip does not use.
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            questionGrid.Children.Add(questionLabel);
            questionGrid.Children.Add(iconGrid);

            // Answer (read only) with dropdown
            var answerEntry = new Entry
            {
                IsEnabled = false,
                MaxLength = 1000
            };
            // The entry is disabled, so the user cannot type an answer. The shown text comes from
            // the item's EditorTextReadOnly property, which the dropdown flow is expected to set.
            answerEntry.SetBinding(Entry.TextProperty, "EditorTextReadOnly", BindingMode.TwoWay);

            // The gray StackLayout with 1-unit padding around white content gives a thin gray
            // outline. The dropdown button uses the same pattern.
            var answerBorder = new StackLayout
            {
                BackgroundColor = Color.LightGray,
                Padding = new Thickness(1)
            };
            answerBorder.Children.Add(answerEntry);

            var answerLayout = new StackLayout
            {
                BackgroundColor = Color.White
            };
            Grid.SetRow(answerLayout, 0);
            Grid.SetColumn(answerLayout, 0);
            answerLayout.Children.Add(answerBorder);

            // The dropdown button sends the row item to ShowDropdownCommand. It has a fixed image
            // and a 36 by 34 size so it lines up beside the answer entry.
            var dropdownButton = CreateIconButton("BindingContext.ShowDropdownCommand");
            dropdownButton.Source = ImageSource.FromFile("dropdown.png");
            dropdownButton.BackgroundColor = Color.White;
            dropdownButton.HeightRequest = 34;
            dropdownButton.WidthRequest = 36;

            var dropdownBorder = new StackLayout
            {
                BackgroundColor = Color.LightGray,
                Padding = new Thickness(1)
            };
            dropdownBorder.Children.Add(dropdownButton);

            var dropdownLayout = new StackLayout
            {
                BackgroundColor = Color.White
            };
            Grid.SetRow(dropdownLayout, 0);
            Grid.SetColumn(dropdownLayout, 1);
            dropdownLayout.Children.Add(dropdownBorder);

            // Comment
            var commentLabel = new Label
            {
                Text = "Comment"
            };

            // The save button calls the same EntryUnfocusedCommand as leaving the comment entry,
            // so an explicit save and a focus change go to one handler.
            var saveCommentButton = CreateIconButton("BindingContext.EntryUnfocusedCommand");
            saveCommentButton.Source = ImageSource.FromFile("save.png");

            var commentHeaderLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            commentHeaderLayout.Children.Add(commentLabel);
            commentHeaderLayout.Children.Add(saveCommentButton);

            // The behavior fires EntryUnfocusedCommand when the comment entry raises its Unfocused
            // event. The command and parameter are bound the same way as the buttons.
            var unfocusedBehavior = new EventToCommandBehavior();
            unfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
            unfocusedBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
            unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
            unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));

            var commentEntry = new Entry
            {
                MaxLength = 1000
            };
            commentEntry.SetBinding(Entry.TextProperty, "CommentText", BindingMode.TwoWay);
            // Editing comments is switched on and off for all rows at once by the page-level
            // IsControlEnabled, not by the item.
            commentEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsControlEnabled", source: MainListView));
            commentEntry.Behaviors.Add(unfocusedBehavior);

            var commentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Fill
            };
            // The comment block goes in row 1 and spans the answer and dropdown columns, so it
            // runs the full width under them.
            Grid.SetRow(commentLayout, 1);
            Grid.SetColumn(commentLayout, 0);
            Grid.SetColumnSpan(commentLayout, 2);
            commentLayout.Children.Add(commentHeaderLayout);
            commentLayout.Children.Add(commentEntry);

            var detailGrid = new Grid
            {
                Style = (Style)FindResource("NoPaddingCellGridStyle")
            };
            detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailGrid.Children.Add(answerLayout);
            detailGrid.Children.Add(dropdownLayout);
            detailGrid.Children.Add(commentLayout);

            var detailLayout = new StackLayout();
            // The answer and comment area shows only while the item's IsExpanded is true, so
            // collapsed rows show just the header and question.
            detailLayout.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");
            detailLayout.Children.Add(detailGrid);

            // Cell
            var contentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            contentLayout.Children.Add(sectionHeaderLayout);
            contentLayout.Children.Add(questionGrid);
            contentLayout.Children.Add(detailLayout);

            var outerLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill
            };
            outerLayout.Children.Add(contentLayout);

            var cellGrid = new Grid
            {
                Style = (Style)FindResource("CellGridStyle"),
                BackgroundColor = Color.White
            };
            cellGrid.Children.Add(outerLayout);

            var frame = new Frame
            {
                Style = (Style)FindResource("ItemFrameStyle"),
                Content = cellGrid
            };
            // The frame's padding and background both bind to the item. The white cellGrid inside
            // covers the rest, so the padding strip shows as a border whose width and colour
            // follow FrameBorderWidth and FrameBorderColor.
            frame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
            frame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");

            return new ViewCell
            {
                View = frame
            };
        }

        /// <summary>
        /// Looks up the key in the page's resources first, then in the application's resources. It
        /// returns null when neither has the key or there is no current application. Callers cast
        /// the result directly, so a missing key leaves a null style or converter.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }
    }
}
