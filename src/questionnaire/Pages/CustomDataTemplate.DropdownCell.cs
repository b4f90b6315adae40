/*
 * Builds the cell layout for a dropdown-style questionnaire item as a Xamarin.Forms DataTemplate,
 * whose factory creates a fresh ViewCell each time the list needs a row. Each cell is a bordered
 * frame holding an optional section header, a question row with status and action buttons, and an
 * expandable area with a read-only answer entry, a dropdown button and a comment entry. Visual
 * state binds to properties of the row's item, while taps and edits go to commands reached through
 * the page's MainListView, with the row's item itself as the command parameter. Styles and a
 * converter are read from this resource dictionary by key.
 */
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.Converters;
using Questionnaire.Core.CustomControls;
using System;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    /// <summary>
    /// Defines CustomDataTemplate class
    /// </summary>
    public partial class CustomDataTemplate : ResourceDictionary
    {
        #region Public Methods

        /// <summary>
        /// Load datatemplate
        /// </summary>
        public object LoadDataTemplate()
        {
            // Returns the template as object; the layout is not built here but inside the factory
            // lambda, so nothing below runs until the list creates a cell.
            DataTemplate customTemplate;
            // The factory runs once per created cell, so every style lookup, cast and MainListView
            // search below happens at cell creation and against whatever page is current at that
            // moment.
            var editorTemplate = new DataTemplate(() =>
                                {
                                    var viewCell = new ViewCell();
                                    var frame = new Frame();
                                    // Styles are fetched by key from this dictionary and cast to
                                    // Style; an entry of another type makes the cast throw when a
                                    // cell is built.
                                    frame.Style = (Style)this["ItemFrameStyle"];
                                    // Padding and background both come from the row item, and the
                                    // grid inside is painted white, so the padded strip shows as a
                                    // border in FrameBorderColor whose thickness follows
                                    // FrameBorderWidth.
                                    frame.SetBinding(Frame.PaddingProperty, "FrameBorderWidth");
                                    frame.SetBinding(Frame.BackgroundColorProperty, "FrameBorderColor");

                                    var gridLayout = new Grid();
                                    gridLayout.Style = (Style)this["CellGridStyle"];
                                    // White fill covers the frame's own background everywhere
                                    // except the padding, which is what makes the border visible.
                                    gridLayout.BackgroundColor = Color.White;

                                    var stackLayout = new StackLayout();
                                    stackLayout.VerticalOptions = LayoutOptions.Fill;

                                    var questionStackLayout = new StackLayout();
                                    questionStackLayout.Orientation = StackOrientation.Vertical;

                                    var sectionHeaderStackLayout = new StackLayout();
                                    // The header block shows only when the item's
                                    // DisplaySectionHeader is true; a hidden StackLayout child
                                    // takes no space, so rows without a header start directly at
                                    // the question.
                                    sectionHeaderStackLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
                                    sectionHeaderStackLayout.Style = (Style)this["QuestionHeaderStyle"];
                                    var sectionHeaderLabel = new Label();
                                    sectionHeaderLabel.SetBinding(Label.TextProperty, "SectionHeader");
                                    sectionHeaderLabel.Style = (Style)this["HeaderLabelStyle"];

                                    sectionHeaderStackLayout.Children.Add(sectionHeaderLabel);
                                    questionStackLayout.Children.Add(sectionHeaderStackLayout);

                                    var innerGridLabel = new Grid();
                                    innerGridLabel.Style = (Style)this["NoPaddingCellGridStyle"];
                                    innerGridLabel.SetBinding(VisualElement.BackgroundColorProperty, "QuestionBackground");
                                    // The star column takes whatever width is left after the Auto
                                    // column, which is sized to the button strip, so the question
                                    // text gets the remaining width.
                                    innerGridLabel.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                                    innerGridLabel.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

                                    var questionLabel = new Label();
                                    Grid.SetColumn(questionLabel, 0);
                                    questionLabel.SetBinding(Label.TextProperty, "Question");
                                    questionLabel.FontAttributes = FontAttributes.Bold;
                                    // Tapping the question text is the only interaction on the
                                    // label; it goes through this recognizer rather than a button.
                                    var tapGestureRecognizer = new TapGestureRecognizer();

                                    // The source is the element named MainListView on the
                                    // NavigationPage's current page, and the path climbs to that
                                    // list's parent and its BindingContext; the cast throws if the
                                    // app's MainPage is not a NavigationPage.
                                    tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding
                                    {
                                        Source = ((NavigationPage)Application.Current.MainPage).CurrentPage.FindByName("MainListView"),
                                        Path = "Parent.BindingContext.QuestionLabelCommand"
                                    });

                                    // The path "." binds the parameter to the cell's own
                                    // BindingContext, so the command receives the row's item.
                                    tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                                    questionLabel.GestureRecognizers.Add(tapGestureRecognizer);

                                    innerGridLabel.Children.Add(questionLabel);

                                    var buttonOuterGrid = new Grid();
                                    Grid.SetColumn(buttonOuterGrid, 1);
                                    buttonOuterGrid.Style = (Style)this["NoPaddingCellGridStyle"];
                                    // Five Auto columns, one per icon button in columns 0 to 4,
                                    // each as wide as its content, in a single row fixed at 26
                                    // units high.
                                    buttonOuterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                                    buttonOuterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                                    buttonOuterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                                    buttonOuterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                                    buttonOuterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                                    buttonOuterGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("26") });

                                    var requireButton = new Button();
                                    Grid.SetColumn(requireButton, 0);
                                    // The icon depends on Incomplete through the converter from
                                    // this dictionary, and the button is shown only when the item
                                    // is Mandatory; it has no command, so it acts as an indicator.
                                    requireButton.SetBinding(Button.ImageProperty, new Binding
                                    {
                                        Converter = (RequiredControlIconConverter)this["RequiredControlIconConverter"],
                                        Path = "Incomplete"
                                    });
                                    requireButton.Style = (Style)this["ButtonImageStyle"];
                                    requireButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");

                                    buttonOuterGrid.Children.Add(requireButton);

                                    var notApplicableButton = new Button();
                                    // A fixed image with no command, shown only when the item's
                                    // NotApplicable is true.
                                    notApplicableButton.Image = (FileImageSource)new FileImageSourceConverter().ConvertFromInvariantString("NA.png");
                                    Grid.SetColumn(notApplicableButton, 1);
                                    notApplicableButton.SetBinding(VisualElement.IsVisibleProperty, "NotApplicable");
                                    notApplicableButton.Style = (Style)this["ButtonImageStyle"];
                                    buttonOuterGrid.Children.Add(notApplicableButton);

                                    var gotoFailedButton = new Button();
                                    Grid.SetColumn(gotoFailedButton, 2);
                                    // The icon comes from the item's FailedImageFile, so the item
                                    // decides what this button looks like.
                                    gotoFailedButton.SetBinding(Button.ImageProperty, "FailedImageFile");
                                    gotoFailedButton.Style = (Style)this["ButtonImageStyle"];
                                    // Same lookup as the question tap: the command is
                                    // GotoFailedReasonCommand on the list's parent's
                                    // BindingContext.
                                    gotoFailedButton.SetBinding(Button.CommandProperty, new Binding
                                    {
                                        Source = ((NavigationPage)Application.Current.MainPage).CurrentPage.FindByName("MainListView"),
                                        Path = "Parent.BindingContext.GotoFailedReasonCommand"
                                    });

                                    gotoFailedButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                                    buttonOuterGrid.Children.Add(gotoFailedButton);

                                    var noteButton = new Button();
                                    Grid.SetColumn(noteButton, 3);
                                    // Icon from NoteImageFile; pressing it sends the row's item to
                                    // GotoNotesCommand found the same way.
                                    noteButton.SetBinding(Button.ImageProperty, "NoteImageFile");
                                    noteButton.Style = (Style)this["ButtonImageStyle"];
                                    noteButton.SetBinding(Button.CommandProperty, new Binding
                                    {
                                        Source = ((NavigationPage)Application.Current.MainPage).CurrentPage.FindByName("MainListView"),
                                        Path = "Parent.BindingContext.GotoNotesCommand"
                                    });
                                    noteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                                    buttonOuterGrid.Children.Add(noteButton);

                                    var goToImageButton = new Button();
                                    Grid.SetColumn(goToImageButton, 4);
                                    goToImageButton.Style = (Style)this["ButtonImageStyle"];
                                    // Icon from CameraImageFile; pressing it sends the row's item
                                    // to GotoImageCommand found the same way.
                                    goToImageButton.SetBinding(Button.ImageProperty, "CameraImageFile");
                                    goToImageButton.SetBinding(Button.CommandProperty, new Binding
                                    {
                                        Source = ((NavigationPage)Application.Current.MainPage).CurrentPage.FindByName("MainListView"),
                                        Path = "Parent.BindingContext.GotoImageCommand"
                                    });
                                    goToImageButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                                    buttonOuterGrid.Children.Add(goToImageButton);

                                    // The whole button strip goes into column 1 of the question
                                    // row, the Auto column.
                                    innerGridLabel.Children.Add(buttonOuterGrid);

                                    questionStackLayout.Children.Add(innerGridLabel);

                                    var innerQuestionsStackLayout = new StackLayout();
                                    // The answer and comment area is shown only while the item's
                                    // IsExpanded is true; otherwise the cell collapses to header
                                    // and question row.
                                    innerQuestionsStackLayout.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");

                                    // Three columns (star, Auto, Auto) and two Auto rows; row 0
                                    // holds the answer entry in column 0 and the dropdown button
                                    // in column 1, row 1 holds the comment area across columns 0
                                    // and 1, and column 2 has no child.
                                    var descriptionLayout = new Grid
                                    {
                                        Style = (Style)this["NoPaddingCellGridStyle"],
                                        ColumnDefinitions =
                                    {
                                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") }
                                    },
                                        RowDefinitions =
                                    {
                                        new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                                        new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                                    }
                                    };

                                    var questionTextEditLayout = new StackLayout()
                                    {
                                        BackgroundColor = Color.White
                                    };
                                    Grid.SetRow(questionTextEditLayout, 0);
                                    Grid.SetColumn(questionTextEditLayout, 0);

                                    // A light gray layout with padding 1 inside a white one leaves
                                    // a one-unit gray outline around the entry it contains.
                                    var innerQuestionTextEditLayout = new StackLayout
                                    {
                                        BackgroundColor = Color.LightGray,
                                        Padding = 1
                                    };

                                    // The entry is disabled, so the user cannot type the answer;
                                    // it only displays EditorTextReadOnly, and input is capped at
                                    // 1000 characters.
                                    var questionTextEditLayoutEntry = new Entry
                                    {
                                        IsEnabled = false,
                                        MaxLength = 1000,
                                    };
                                    // Two-way binding pushes text changes back to the item, but
                                    // since the entry is disabled the displayed value changes only
                                    // from the item side.
                                    questionTextEditLayoutEntry.SetBinding(Entry.TextProperty, new Binding("EditorTextReadOnly", BindingMode.TwoWay));

                                    innerQuestionTextEditLayout.Children.Add(questionTextEditLayoutEntry);
                                    questionTextEditLayout.Children.Add(innerQuestionTextEditLayout);

                                    descriptionLayout.Children.Add(questionTextEditLayout);
                                    var buttonType1 = new StackLayout { BackgroundColor = Color.White };
                                    Grid.SetRow(buttonType1, 0);
                                    Grid.SetColumn(buttonType1, 1);
                                    var innerbuttonType1 = new StackLayout
                                    {
                                        BackgroundColor = Color.LightGray,
                                        Padding = 1
                                    };
                                    // The dropdown button requests a fixed 36 by 34 size with a
                                    // white background so it sits inside the same gray outline as
                                    // the entry.
                                    var entryUnfocusBtnForEditor = new Button
                                    {
                                        Image = (FileImageSource)new FileImageSourceConverter().ConvertFromInvariantString("dropdown.png"),
                                        BackgroundColor = Color.White,
                                        HeightRequest = 34,
                                        WidthRequest = 36
                                    };
                                    // Pressing the dropdown button sends the row's item to
                                    // ShowDropdownCommand on the list's parent's BindingContext.
                                    entryUnfocusBtnForEditor.SetBinding(Button.CommandProperty, new Binding
                                    {
                                        Source = ((NavigationPage)Application.Current.MainPage).CurrentPage.FindByName("MainListView"),
                                        Path = "Parent.BindingContext.ShowDropdownCommand"
                                    });

                                    entryUnfocusBtnForEditor.SetBinding(Button.CommandParameterProperty, new Binding("."));
                                    innerbuttonType1.Children.Add(entryUnfocusBtnForEditor);

                                    buttonType1.Children.Add(innerbuttonType1);
                                    descriptionLayout.Children.Add(buttonType1);

                                    var commentLayout = new StackLayout();
                                    Grid.SetRow(commentLayout, 1);
                                    Grid.SetColumn(commentLayout, 0);
                                    // Spanning two columns lets the comment area use the width of
                                    // both the entry and the dropdown button above it.
                                    Grid.SetColumnSpan(commentLayout, 2);
                                    commentLayout.Orientation = StackOrientation.Vertical;
                                    commentLayout.VerticalOptions = LayoutOptions.Fill;

                                    var commentBtnAndEntryLayout = new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal
                                    };

                                    // A plain caption with fixed text, placed left of the save
                                    // button in a horizontal row.
                                    Label lblComment = new Label();
                                    lblComment.Text = "Comment";
                                    commentBtnAndEntryLayout.Children.Add(lblComment);
                                    // Image-only save button: the Text is set to an empty string
                                    // so only save.png shows.
                                    var buttonType2 = new Button
                                    {
                                        Style = (Style)this["ButtonSFImageStyle"],
                                        Image = (FileImageSource)new FileImageSourceConverter().ConvertFromInvariantString("save.png"),
                                        Text = ""
                                    };

                                    // Unlike the commands above, this path starts at the list's
                                    // own BindingContext instead of its parent's, so
                                    // EntryUnfocusedCommand is looked up on the list's context.
                                    buttonType2.SetBinding(Button.CommandProperty, new Binding
                                    {
                                        Source = ((NavigationPage)Application.Current.MainPage).CurrentPage.FindByName("MainListView"),
                                        Path = "BindingContext.EntryUnfocusedCommand"
                                    });
                                    buttonType2.SetBinding(Button.CommandParameterProperty, new Binding("."));
                                    commentBtnAndEntryLayout.Children.Add(buttonType2);

                                    commentLayout.Children.Add(commentBtnAndEntryLayout);

                                    // Free-text comment entry, capped at 1000 characters.
                                    var questionCommentLayout2 = new Entry
                                    {
                                        MaxLength = 1000
                                    };
                                    // Two-way binding writes each edit straight into the item's
                                    // CommentText, so the command below reads the typed text from
                                    // the item it receives.
                                    questionCommentLayout2.SetBinding(Entry.TextProperty, new Binding("CommentText", BindingMode.TwoWay));
                                    // Whether comments can be edited comes from IsControlEnabled
                                    // on the list's BindingContext, so one value enables or
                                    // disables the comment entry of every cell at once.
                                    questionCommentLayout2.SetBinding(VisualElement.IsEnabledProperty, new Binding
                                    {
                                        Source = ((NavigationPage)Application.Current.MainPage).CurrentPage.FindByName("MainListView"),
                                        Path = "BindingContext.IsControlEnabled"
                                    });
                                    // Raises a command when the comment entry loses focus, so the
                                    // comment reaches the same handler as the save button without
                                    // a press.
                                    var entryUnfocus = new EventToCommandBehavior
                                    {
                                        EventName = "Unfocused",
                                        UseInputParameter = true
                                    };

                                    // Bound to the same EntryUnfocusedCommand as the save button,
                                    // which makes leaving the field and tapping save end in one
                                    // handler.
                                    entryUnfocus.SetBinding(EventToCommandBehavior.CommandProperty, new Binding
                                    {
                                        Source = ((NavigationPage)Application.Current.MainPage).CurrentPage.FindByName("MainListView"),
                                        Path = "BindingContext.EntryUnfocusedCommand"
                                    });

                                    // Explicit parameter binding to the row's item, matching the
                                    // save button's parameter.
                                    entryUnfocus.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                                    questionCommentLayout2.Behaviors.Add(entryUnfocus);
                                    commentLayout.Children.Add(questionCommentLayout2);

                                    descriptionLayout.Children.Add(commentLayout);

                                    innerQuestionsStackLayout.Children.Add(descriptionLayout);

                                    questionStackLayout.Children.Add(innerQuestionsStackLayout);

                                    // Composition runs inside out: the question stack goes into
                                    // the outer stack, that into the white grid, the grid into the
                                    // bordered frame, and the frame becomes the cell's view.
                                    stackLayout.Children.Add(questionStackLayout);
                                    gridLayout.Children.Add(stackLayout);
                                    frame.Content = gridLayout;
                                    viewCell.View = frame;
                                    // A new ViewCell is returned on every call, so no views are
                                    // shared between rows.
                                    return viewCell;
                                });

            // The local only carries the template to the return; callers receive it typed as
            // object.
            customTemplate = editorTemplate;
            return customTemplate;
        }
        #endregion
    }
}
