/*
 * Builds, entirely in code, the list cell for a radio-choice question with a free-text comment,
 * and returns it as a new ViewCell. Most views bind to properties of the item the cell shows.
 * Commands and the enabled flag use paths starting with "BindingContext.", built through
 * ListCommandBinding, and most commands get the item itself as their parameter ("."). The layout
 * nests a section header grid above a frame. The frame holds a top grid (N/A button, colour bar,
 * question text, confirm buttons and status icons) and a collapsible answer section (choice
 * buttons plus comment entry). Styles, converters and colours come from the page's FindResource
 * helper and its colour members.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.ViewModels;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Behaviors;
using Syncfusion.ListView.XForms;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        /// <summary>
        /// Each call creates a complete, independent view tree and keeps no state, so every cell
        /// gets its own controls and bindings.
        /// </summary>
        private ViewCell CreateQuestionCell()
        {
            // Section header
            var headerLabel = new Label
            {
                Style = FindResource<Style>("HeaderLabelStyle"),
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 3, 0, 0)
            };
            // Only this label is added to the header grid, so its two Auto columns stay empty and
            // take no width; the label fills the Star column.
            Grid.SetColumn(headerLabel, 0);
            headerLabel.SetBinding(Label.TextProperty, "SectionHeader");

            var headerGrid = new Grid
            {
                Style = FindResource<Style>("QuestionHeaderStyle")
            };
            // Whether the header shows is controlled by DisplaySectionHeader. This is separate
            // from ShowSection on the frame below, so a header can stay visible while its
            // section's body is hidden.
            headerGrid.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
            headerGrid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("SectionNA", converter: FindResource<IValueConverter>("SectionNABGColorConverter")));
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.Children.Add(headerLabel);

            // Question area
            var naButton = new ImageButton
            {
                Style = FindResource<Style>("ButtonIcon28Style"),
                VerticalOptions = LayoutOptions.Start
            };
            // The N/A toggle sits in column 0 of questionGrid, whose width is Auto, so the column
            // is as wide as the button.
            Grid.SetRow(naButton, 0);
            Grid.SetColumn(naButton, 0);
            naButton.SetBinding(ImageButton.SourceProperty,
                new Binding("NotApplicable", converter: FindResource<IValueConverter>("NAImageConverter")));
            // The parameter "." passes the bound item itself, so the command knows which
            // question's N/A state to change; the icon is converted from NotApplicable.
            naButton.SetBinding(ImageButton.CommandProperty, ListCommandBinding("BindingContext.ChangeNACommand"));
            naButton.SetBinding(ImageButton.CommandParameterProperty, ".");

            // The bar has no children and sits in column 1, which is fixed at 8 units wide, so it
            // appears as a thin coloured strip whose colour comes from QuestionBarBackground.
            var questionBar = new StackLayout();
            Grid.SetRow(questionBar, 0);
            Grid.SetColumn(questionBar, 1);
            questionBar.SetBinding(VisualElement.BackgroundColorProperty, "QuestionBarBackground");

            // Tapping the question text runs QuestionLabelCommand with the tapped item as
            // parameter.
            var questionTap = new TapGestureRecognizer();
            questionTap.SetBinding(TapGestureRecognizer.CommandProperty, ListCommandBinding("BindingContext.QuestionLabelCommand"));
            questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

            var questionLabel = new Label
            {
                Style = FindResource<Style>("LabelWithThemeStyle")
            };
            Grid.SetRow(questionLabel, 0);
            Grid.SetColumn(questionLabel, 2);
            questionLabel.SetBinding(Label.TextProperty, "Question");
            questionLabel.GestureRecognizers.Add(questionTap);

            // Column 2 stacks the question (row 0), the answer text (row 1) and the comment text
            // (row 2); the answer and comment rows each hide through their own Show flags.
            var answerLabel = new Label
            {
                Style = FindResource<Style>("LabelWithThemeStyle")
            };
            Grid.SetRow(answerLabel, 1);
            Grid.SetColumn(answerLabel, 2);
            answerLabel.SetBinding(Label.TextProperty, "TextValue");
            answerLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowRadioAnswer");

            var commentLabel = new Label
            {
                Style = FindResource<Style>("LabelWithThemeStyle")
            };
            Grid.SetRow(commentLabel, 2);
            Grid.SetColumn(commentLabel, 2);
            commentLabel.SetBinding(Label.TextProperty, "CommentText");
            commentLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowComment");

            // Confirmation buttons for a default answer; the selected index is kept two-way in
            // ConfirmAnswerSelIndex and the choices come from ConfirmChoices.
            var confirmGroup = new BindableButtonGroup
            {
                MinimumWidth = 140,
                VerticalOptions = LayoutOptions.Start
            };
            confirmGroup.SetBinding(BindableButtonGroup.RadioOrientationProperty, "RadioOrientation");
            // It uses the same unanswered setting and colours as answerGroup, but it has no
            // failed-item colouring and no IsEnabled binding.
            confirmGroup.SetValue(BindableButtonGroup.UnansweredItemsDelimitedProperty, "0");
            confirmGroup.SetValue(BindableButtonGroup.UnansweredSelectedBackgroundColorProperty, UnansweredSelectedColor);
            confirmGroup.SetValue(BindableButtonGroup.SelectedBackgroundColorProperty, SelectedColor);
            confirmGroup.SetValue(BindableButtonGroup.UnselectedBackgroundColorProperty, Color.Silver);
            confirmGroup.SetValue(BindableButtonGroup.SelectedLabelColorProperty, Color.Black);
            confirmGroup.SetValue(BindableButtonGroup.UnselectedLabelColorProperty, Color.Black);
            confirmGroup.SetBinding(BindableButtonGroup.SelectedIndexProperty, new Binding("ConfirmAnswerSelIndex", BindingMode.TwoWay));
            confirmGroup.SetBinding(BindableButtonGroup.ItemsSourceProperty, "ConfirmChoices");

            var confirmLayout = new StackLayout();
            // Row 3 spans all three columns, so the confirm buttons start under the N/A button
            // instead of being squeezed into the text column.
            Grid.SetRow(confirmLayout, 3);
            Grid.SetColumn(confirmLayout, 0);
            Grid.SetColumnSpan(confirmLayout, 3);
            confirmLayout.SetBinding(VisualElement.IsVisibleProperty, "ConfirmDefAnswer");
            confirmLayout.Children.Add(confirmGroup);

            // Four Auto rows hold the question, the answer, the comment and the confirm area; the
            // columns are Auto (N/A button), 8 units (bar) and Star (text).
            var questionGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            Grid.SetColumn(questionGrid, 0);
            questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            questionGrid.Children.Add(naButton);
            questionGrid.Children.Add(questionBar);
            questionGrid.Children.Add(questionLabel);
            questionGrid.Children.Add(answerLabel);
            questionGrid.Children.Add(commentLabel);
            questionGrid.Children.Add(confirmLayout);

            // Action icons
            var requiredButton = new ImageButton
            {
                Style = FindResource<Style>("ButtonIconStyle")
            };
            Grid.SetColumn(requiredButton, 0);
            requiredButton.SetBinding(ImageButton.SourceProperty,
                new Binding("Incomplete", converter: FindResource<IValueConverter>("RequiredControlIconConverter")));
            requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");

            // The first argument runs from 1 to 4, next to requiredButton's explicit column 0,
            // matching the five Auto columns of iconGrid; the icon images come from the item's
            // image-file properties.
            var failedButton = CreateIconButton(1, "BindingContext.GotoFailedReasonCommand");
            failedButton.SetBinding(ImageButton.SourceProperty, "FailedImageFile");

            var notesButton = CreateIconButton(2, "BindingContext.GotoNotesCommand");
            notesButton.SetBinding(ImageButton.SourceProperty, "NoteImageFile");

            var imageButton = CreateIconButton(3, "BindingContext.GotoImageCommand");
            imageButton.SetBinding(ImageButton.SourceProperty, "CameraImageFile");

            var quickPhotoButton = CreateIconButton(4, "BindingContext.QuickPhotoCommand");
            // The quick-photo icon uses a fixed image file rather than a binding, so it looks the
            // same for every item.
            quickPhotoButton.Source = ImageSource.FromFile("cameraflash.png");

            var iconGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            Grid.SetColumn(iconGrid, 1);
            // There is one Auto column per icon and a single row fixed at 26 units, which caps the
            // icon strip's height.
            for (int i = 0; i < 5; i++)
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            iconGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });
            iconGrid.Children.Add(requiredButton);
            iconGrid.Children.Add(failedButton);
            iconGrid.Children.Add(notesButton);
            iconGrid.Children.Add(imageButton);
            iconGrid.Children.Add(quickPhotoButton);

            // The question grid fills the Star column and the icons take an Auto column on the
            // right. Neither child sets a row, so both sit in row 0, and the empty second Auto row
            // has no height.
            var topGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            topGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            topGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            topGrid.Children.Add(questionGrid);
            topGrid.Children.Add(iconGrid);

            // Answer section
            var answerGroup = new BindableButtonGroup
            {
                MinimumWidth = 140,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(answerGroup, 0);
            Grid.SetColumn(answerGroup, 0);
            answerGroup.SetBinding(BindableButtonGroup.RadioOrientationProperty, "RadioOrientation");
            // The enabled state comes from BindingContext.IsControlEnabled, the same source
            // commentEntry uses, so the choice buttons and the comment field are enabled or
            // disabled together.
            answerGroup.SetBinding(VisualElement.IsEnabledProperty, ListCommandBinding("BindingContext.IsControlEnabled"));
            answerGroup.SetValue(BindableButtonGroup.UnansweredItemsDelimitedProperty, "0");
            answerGroup.SetValue(BindableButtonGroup.UnansweredSelectedBackgroundColorProperty, UnansweredSelectedColor);
            // Unlike the confirm group, this group takes failed items from the item's FailedValue
            // and colours a selected one with FailedSelectedColor.
            answerGroup.SetBinding(BindableButtonGroup.FailedItemsDelimitedProperty, "FailedValue");
            answerGroup.SetValue(BindableButtonGroup.FailedItemSelectedBackgroundColorProperty, FailedSelectedColor);
            answerGroup.SetValue(BindableButtonGroup.SelectedBackgroundColorProperty, SelectedColor);
            answerGroup.SetValue(BindableButtonGroup.UnselectedBackgroundColorProperty, Color.Silver);
            answerGroup.SetValue(BindableButtonGroup.SelectedLabelColorProperty, Color.Black);
            answerGroup.SetValue(BindableButtonGroup.UnselectedLabelColorProperty, Color.Black);
            // The two-way binding writes a tap straight back to RadioButtonSelection, and changes
            // in the model move the highlighted button.
            answerGroup.SetBinding(BindableButtonGroup.SelectedIndexProperty, new Binding("RadioButtonSelection", BindingMode.TwoWay));
            answerGroup.SetBinding(BindableButtonGroup.ItemsSourceProperty, "Choices");

            // This wrapper has no row or column set, so it takes row 0, column 0 of answerGrid.
            var answerGroupLayout = new StackLayout();
            answerGroupLayout.Children.Add(answerGroup);

            var commentTitle = new Label
            {
                Text = "Comment",
                Style = FindResource<Style>("LabelWithThemeStyle")
            };

            // The save button runs the same EntryUnfocusedCommand as the entry's Unfocused
            // behaviour, so a comment is submitted either by tapping save or by leaving the field.
            var saveCommentButton = new ImageButton
            {
                Style = FindResource<Style>("ButtonIconStyle"),
                Source = ImageSource.FromFile("save.png")
            };
            saveCommentButton.SetBinding(ImageButton.CommandProperty, ListCommandBinding("BindingContext.EntryUnfocusedCommand"));
            saveCommentButton.SetBinding(ImageButton.CommandParameterProperty, ".");

            var commentHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            commentHeader.Children.Add(commentTitle);
            commentHeader.Children.Add(saveCommentButton);

            // The behaviour runs EntryUnfocusedCommand when the entry raises Unfocused, with the
            // item as the command parameter.
            var unfocusedBehavior = new EventToCommandBehavior();
            unfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
            unfocusedBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
            unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, ListCommandBinding("BindingContext.EntryUnfocusedCommand"));
            unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");

            // MaxLength stops typing after 1000 characters.
            var commentEntry = new CustomEntry
            {
                Style = FindResource<Style>("EntryWithThemeStyle"),
                MaxLength = 1000
            };
            // The comment is bound two-way to CommentText, the same property commentLabel shows in
            // the top grid, so an edit here also changes that label.
            commentEntry.SetBinding(Entry.TextProperty, new Binding("CommentText", BindingMode.TwoWay));
            commentEntry.SetBinding(VisualElement.IsEnabledProperty, ListCommandBinding("BindingContext.IsControlEnabled"));
            commentEntry.Behaviors.Add(unfocusedBehavior);

            var commentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Fill
            };
            // Row 1 spans both columns of answerGrid, so the comment area runs under the button
            // group and also uses the 40-unit right column that stays empty beside the group.
            Grid.SetRow(commentLayout, 1);
            Grid.SetColumn(commentLayout, 0);
            Grid.SetColumnSpan(commentLayout, 2);
            commentLayout.Children.Add(commentHeader);
            commentLayout.Children.Add(commentEntry);

            var answerGrid = new Grid
            {
                Style = FindResource<Style>("NoPaddingCellGridStyle")
            };
            Grid.SetColumn(answerGrid, 1);
            // A Star column for content and a fixed 40-unit right column; the two Auto rows hold
            // the buttons and then the comment.
            answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            answerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            answerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            answerGrid.Children.Add(answerGroupLayout);
            answerGrid.Children.Add(commentLayout);

            var answerSection = new StackLayout();
            // The whole answer area (buttons and comment) collapses when ShowAnswerSection is
            // false, leaving only the top grid inside the frame.
            answerSection.SetBinding(VisualElement.IsVisibleProperty, "ShowAnswerSection");
            answerSection.Children.Add(answerGrid);

            // The white background covers the frame's own colour everywhere except the padding
            // ring around it.
            var frameContent = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = Color.White
            };
            frameContent.Children.Add(topGrid);
            frameContent.Children.Add(answerSection);

            var itemFrame = new Frame
            {
                Style = FindResource<Style>("ItemFrameStyle"),
                Content = frameContent
            };
            // Padding comes from FrameBorderWidth and the background from FrameBorderColor, so the
            // ring left around the white content acts as a coloured border. For example, a width
            // of 2 with a red colour gives a 2-unit red edge on every side.
            itemFrame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
            itemFrame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");
            // ShowSection hides only the frame; headerGrid above it has its own visibility
            // binding.
            itemFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowSection");

            var cellLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0)
            };
            // The header comes first so it stays above the question frame in every cell.
            cellLayout.Children.Add(headerGrid);
            cellLayout.Children.Add(itemFrame);

            var cellGrid = new Grid
            {
                Style = FindResource<Style>("CellGridStyle"),
                BackgroundColor = Color.White
            };
            cellGrid.Children.Add(cellLayout);

            // The grid is wrapped in a new ViewCell, and all the bindings above resolve once the
            // cell receives its item as BindingContext.
            return new ViewCell { View = cellGrid };
        }
    }
}
