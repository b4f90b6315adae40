/*
 * Builds the cells of a questionnaire list in code and resolves the styles, converters and
 * commands they use. CreateQuestionItemTemplate returns a DataTemplate whose factory makes a new
 * view tree for each cell: a section header, a bordered question frame with a not-applicable
 * toggle, the question text, a confirm button group and action icons, then a text entry for the
 * answer. Plain binding paths resolve against the row's item, while command bindings use
 * MainListView as their source, so "BindingContext.X" reaches the page-level view model and "."
 * passes the row item as the command parameter. The resource lookups search the page's Resources
 * before the application's. The extension class offers chainable helpers that set bindings and
 * grid positions and return the same object.
 */
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    // Members moved (lines kept) from left-out QuestionPage pieces whose other members repeat built ones.
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        // From questionnaire/Pages/QuestionPage.RadioCommentCell.cs (its CreateQuestionCell repeats the built one).
        private static readonly Color UnansweredSelectedColor = Color.FromRgb(255, 223, 117);
        /// <summary>
        /// This and the next colour are fixed at type load; the confirm group below builds the same
        /// RGB values inline, so changing these fields does not recolour that group.
        /// </summary>
        private static readonly Color SelectedColor = Color.FromRgb(184, 224, 180);
        private static readonly Color FailedSelectedColor = Color.FromRgb(255, 183, 191);

        /// <summary>
        /// Looks in the page dictionary first and falls back to the application dictionary only
        /// when the key is absent there. The fallback uses the indexer, so a missing key throws
        /// instead of returning a default, and the cast throws if the stored value is not a T.
        /// </summary>
        private T FindResource<T>(string key)
        {
            // TryGetValue keeps a missing page-level key from throwing, so lookup can move on to
            // the application dictionary.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Binding to MainListView instead of the cell's BindingContext lets a row control reach
        /// members of the list, e.g. the path "BindingContext.GotoNotesCommand" resolves to the
        /// command on the list's view model.
        /// </summary>
        private Binding ListCommandBinding(string path)
        {
            return new Binding(path, source: MainListView);
        }

        /// <summary>
        /// Makes a styled icon button in the given grid column whose command comes from the list
        /// (see ListCommandBinding) and whose parameter is the row item. For example,
        /// CreateIconButton(2, "BindingContext.GotoNotesCommand") gives a button in column 2 that
        /// runs the notes command with its row's item.
        /// </summary>
        private ImageButton CreateIconButton(int column, string commandPath)
        {
            var button = new ImageButton
            {
                Style = FindResource<Style>("ButtonIconStyle")
            };
            Grid.SetColumn(button, column);
            button.SetBinding(ImageButton.CommandProperty, ListCommandBinding(commandPath));
            // "." binds to the cell's own BindingContext, so the command receives the row item it
            // was pressed on.
            button.SetBinding(ImageButton.CommandParameterProperty, ".");
            return button;
        }

        // From questionnaire/Pages/QuestionPage.GetResource.cs (its GetResource<T> repeats the built one).
        private DataTemplate CreateQuestionItemTemplate()
        {
            // The factory runs once per cell the list creates, so every control and binding below
            // is new for each cell and nothing is shared between rows.
            return new DataTemplate(() =>
            {
                var cellGrid = new Grid
                {
                    Style = GetResource<Style>("CellGridStyle"),
                    BackgroundColor = Color.White
                };

                var cellStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0)
                };

                // Section header
                var headerGrid = new Grid
                {
                    Style = GetResource<Style>("QuestionHeaderStyle")
                };
                // The header has its own visibility binding, separate from the frame's ShowSection
                // binding, so a header can show while its question frame is hidden.
                headerGrid.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
                headerGrid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("SectionNA", converter: GetResource<IValueConverter>("SectionNABGColorConverter")));
                // Only column 0 holds a child; the two Auto columns have no content and take up no
                // width.
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var headerLabel = new Label();
                Grid.SetColumn(headerLabel, 0);
                headerLabel.SetBinding(Label.TextProperty, "SectionHeader");
                headerLabel.Style = GetResource<Style>("HeaderLabelStyle");
                headerLabel.BackgroundColor = Color.Transparent;
                headerLabel.Padding = new Thickness(0, 3, 0, 0);
                headerGrid.Children.Add(headerLabel);
                cellStack.Children.Add(headerGrid);

                // Question frame
                var itemFrame = new Frame
                {
                    Style = GetResource<Style>("ItemFrameStyle")
                };
                // The frame's Padding is bound to the border width and its background to the
                // border colour, and frameStack inside it is white. The padding band therefore
                // shows as a coloured border of that width, e.g. a width of 2 shows a 2-unit
                // border.
                itemFrame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
                itemFrame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");
                // ShowSection hides the whole question frame, including the answer entry, while
                // the header can stay visible.
                itemFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowSection");

                var frameStack = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.White
                };

                var questionGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0)
                };
                // Column 0 holds the question text grid and column 1 the icon grid; children added
                // without a row go to row 0.
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var questionTextGrid = new Grid
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                Grid.SetColumn(questionTextGrid, 0);
                questionTextGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                questionTextGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                questionTextGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Column 0 (Auto) holds the not-applicable button, column 1 is a fixed 8-unit
                // strip for the coloured bar, and column 2 (Star) takes the remaining width for
                // the text.
                questionTextGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                questionTextGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
                questionTextGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var notApplicableButton = new ImageButton();
                Grid.SetRow(notApplicableButton, 0);
                Grid.SetColumn(notApplicableButton, 0);
                // The icon comes from the item's NotApplicable value through a converter, so the
                // image follows the item's state whenever the item raises a change for that
                // property.
                notApplicableButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("NotApplicable", converter: GetResource<IValueConverter>("NAImageConverter")));
                notApplicableButton.Style = GetResource<Style>("ButtonIcon28Style");
                // Pressing the button runs ChangeNACommand on the list's view model with this
                // row's item.
                notApplicableButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.ChangeNACommand", source: MainListView));
                notApplicableButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                notApplicableButton.VerticalOptions = LayoutOptions.Start;
                questionTextGrid.Children.Add(notApplicableButton);

                var questionBar = new StackLayout();
                Grid.SetRow(questionBar, 0);
                Grid.SetColumn(questionBar, 1);
                // The bar sits in the 8-unit column of row 0 only, so its colour stripe is as tall
                // as the question row.
                questionBar.SetBinding(VisualElement.BackgroundColorProperty, "QuestionBarBackground");
                questionTextGrid.Children.Add(questionBar);

                var questionLabel = new Label();
                Grid.SetRow(questionLabel, 0);
                Grid.SetColumn(questionLabel, 2);
                questionLabel.SetBinding(Label.TextProperty, "Question");
                questionLabel.Style = GetResource<Style>("LabelWithThemeStyle");
                // Tapping the question label runs QuestionLabelCommand on the list's view model
                // with the row item; a Label has no command of its own, so this uses a gesture
                // recognizer.
                var questionTap = new TapGestureRecognizer();
                questionTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.QuestionLabelCommand", source: MainListView));
                questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                questionLabel.GestureRecognizers.Add(questionTap);
                questionTextGrid.Children.Add(questionLabel);

                var answerLabel = new Label();
                Grid.SetRow(answerLabel, 1);
                Grid.SetColumn(answerLabel, 2);
                // This is the same EditorText the entry below binds two-way, so text typed in the
                // entry also appears here when ShowEditorAnswer is true.
                answerLabel.SetBinding(Label.TextProperty, "EditorText");
                answerLabel.Style = GetResource<Style>("LabelWithThemeStyle");
                answerLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowEditorAnswer");
                questionTextGrid.Children.Add(answerLabel);

                var confirmStack = new StackLayout();
                Grid.SetRow(confirmStack, 2);
                Grid.SetColumn(confirmStack, 0);
                // Spanning all three columns lets the confirm buttons use the full width under the
                // button, bar and text columns.
                Grid.SetColumnSpan(confirmStack, 3);
                confirmStack.SetBinding(VisualElement.IsVisibleProperty, "ConfirmDefAnswer");

                var confirmGroup = new BindableButtonGroup();
                confirmGroup.SetBinding(BindableButtonGroup.RadioOrientationProperty, "RadioOrientation");
                confirmGroup.MinimumWidth = 140;
                // These values are set once per cell and not bound, so they are the same in every
                // row; only orientation, items, and the selected index come from the item.
                confirmGroup.SetValue(BindableButtonGroup.UnansweredItemsDelimitedProperty, "0");
                confirmGroup.SetValue(BindableButtonGroup.UnansweredSelectedBackgroundColorProperty, Color.FromRgb(255, 223, 117));
                confirmGroup.SetValue(BindableButtonGroup.SelectedBackgroundColorProperty, Color.FromRgb(184, 224, 180));
                confirmGroup.SetValue(BindableButtonGroup.UnselectedBackgroundColorProperty, Color.Silver);
                confirmGroup.SetValue(BindableButtonGroup.SelectedLabelColorProperty, Color.Black);
                confirmGroup.SetValue(BindableButtonGroup.UnselectedLabelColorProperty, Color.Black);
                // TwoWay writes the index chosen in the group back to the item's
                // ConfirmAnswerSelIndex, and changes made on the item move the selection.
                confirmGroup.SetBinding(BindableButtonGroup.SelectedIndexProperty,
                    new Binding("ConfirmAnswerSelIndex", BindingMode.TwoWay));
                confirmGroup.VerticalOptions = LayoutOptions.Start;
                confirmGroup.SetBinding(BindableButtonGroup.ItemsSourceProperty, "ConfirmChoices");
                confirmStack.Children.Add(confirmGroup);
                questionTextGrid.Children.Add(confirmStack);
                questionGrid.Children.Add(questionTextGrid);

                // Action icons
                var iconGrid = new Grid
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                Grid.SetColumn(iconGrid, 1);
                // Five Auto columns, one per icon in columns 0 to 4; the single row has a fixed
                // height of 26.
                for (int i = 0; i < 5; i++)
                    iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                iconGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });

                var requiredButton = new ImageButton();
                Grid.SetColumn(requiredButton, 0);
                requiredButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("Incomplete", converter: GetResource<IValueConverter>("RequiredControlIconConverter")));
                requiredButton.Style = GetResource<Style>("ButtonIconStyle");
                requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");
                iconGrid.Children.Add(requiredButton);

                var failedButton = new ImageButton();
                Grid.SetColumn(failedButton, 1);
                failedButton.SetBinding(ImageButton.SourceProperty, "FailedImageFile");
                failedButton.Style = GetResource<Style>("ButtonIconStyle");
                failedButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.GotoFailedReasonCommand", source: MainListView));
                failedButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(failedButton);

                var notesButton = new ImageButton();
                Grid.SetColumn(notesButton, 2);
                notesButton.SetBinding(ImageButton.SourceProperty, "NoteImageFile");
                notesButton.Style = GetResource<Style>("ButtonIconStyle");
                notesButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.GotoNotesCommand", source: MainListView));
                notesButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(notesButton);

                var imageButton = new ImageButton();
                Grid.SetColumn(imageButton, 3);
                imageButton.SetBinding(ImageButton.SourceProperty, "CameraImageFile");
                imageButton.Style = GetResource<Style>("ButtonIconStyle");
                imageButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.GotoImageCommand", source: MainListView));
                imageButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(imageButton);

                var quickPhotoButton = new ImageButton();
                Grid.SetColumn(quickPhotoButton, 4);
                // Unlike the other icons, this image is fixed and not bound, so every row shows
                // the same picture.
                quickPhotoButton.Source = ImageSource.FromFile("cameraflash.png");
                quickPhotoButton.Style = GetResource<Style>("ButtonIconStyle");
                quickPhotoButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.QuickPhotoCommand", source: MainListView));
                quickPhotoButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(quickPhotoButton);

                questionGrid.Children.Add(iconGrid);
                frameStack.Children.Add(questionGrid);

                // Answer entry
                var answerStack = new StackLayout();
                // ShowAnswerSection controls only the entry area; the question text and icons
                // above stay visible.
                answerStack.SetBinding(VisualElement.IsVisibleProperty, "ShowAnswerSection");

                var answerGrid = new Grid
                {
                    Style = GetResource<Style>("NoPaddingCellGridStyle")
                };
                answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var answerEntry = new CustomEntry();
                Grid.SetColumn(answerEntry, 0);
                answerEntry.SetBinding(Entry.TextProperty, new Binding("EditorText", BindingMode.TwoWay));
                answerEntry.Style = GetResource<Style>("EntryWithThemeStyle");
                // IsControlEnabled is read from the list's view model, so one value enables or
                // disables the entries of all rows together.
                answerEntry.SetBinding(VisualElement.IsEnabledProperty,
                    new Binding("BindingContext.IsControlEnabled", source: MainListView));
                // Input is capped at 1000 characters.
                answerEntry.MaxLength = 1000;

                // When the entry loses focus, the behavior runs EntryUnfocusedCommand on the
                // list's view model with the row item as its bound parameter.
                var unfocusedBehavior = new EventToCommandBehavior();
                unfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
                unfocusedBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
                unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty,
                    new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
                unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                answerEntry.Behaviors.Add(unfocusedBehavior);

                answerGrid.Children.Add(answerEntry);
                answerStack.Children.Add(answerGrid);
                frameStack.Children.Add(answerStack);

                itemFrame.Content = frameStack;
                cellStack.Children.Add(itemFrame);
                cellGrid.Children.Add(cellStack);

                // The whole cellGrid tree becomes the cell's view; the list sets the cell's
                // BindingContext to the row item, which the item-relative paths above resolve
                // against.
                return new ViewCell { View = cellGrid };
            });
        }

        // From questionnaire/Pages/QuestionPage.SwipeScrollHandlers.cs (its ctor() repeats the built one, its other handlers call
        // QuestionViewModel members found nowhere).
        private void Question_ItemSwiping(object sender, Syncfusion.ListView.XForms.ItemSwipingEventArgs e)
        {
        }

        // From questionnaire/Pages/QuestionPage.HyperlinkCell.cs (its CreateQuestionCell repeats the built one).
        private object FindResource(string key)
        {
            // Unlike FindResource<T>, this version never throws for a missing key or a missing
            // Application.Current: it returns null and leaves the cast and null check to the
            // caller.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }

    // From questionnaire/Pages/QuestionPage.CustomQuestionCell.cs (its FindTemplateResource and LoadDataTemplate repeat built ones).
    internal static class QuestionTemplateExtensions
    {
        /// <summary>
        /// Sets a binding and returns the same object so calls can be chained, e.g. new
        /// Label().WithBinding(Label.TextProperty, "Question").InRow(0).InColumn(2). The default
        /// path "." binds to the whole BindingContext, and a null source makes the binding resolve
        /// against that BindingContext.
        /// </summary>
        public static T WithBinding<T>(this T bindable, BindableProperty property, string path = ".", BindingMode mode = BindingMode.Default, IValueConverter converter = null, object source = null)
            where T : BindableObject
        {
            bindable.SetBinding(property, new Binding(path, mode, converter, source: source));
            return bindable;
        }

        public static T InRow<T>(this T bindable, int row) where T : BindableObject
        {
            // Grid.Row is an attached property; it is stored on the element now and only affects
            // layout once the element is placed in a Grid.
            Grid.SetRow(bindable, row);
            return bindable;
        }

        public static T InColumn<T>(this T bindable, int column) where T : BindableObject
        {
            // As with InRow, the column is stored on the element and applies only when a Grid lays
            // it out; the element itself is returned for chaining.
            Grid.SetColumn(bindable, column);
            return bindable;
        }
    }
}
