/*
 * Builds the list view row template for the interactive questionnaire page. Each row has an
 * optional section header bar above a framed question card, which shows an integer answer with its
 * unit, a group of confirm buttons and a strip of action icons. Display values and visibility
 * flags bind to the row's own item. Commands bind through the list view to the page's view model,
 * and the row item goes along as the command parameter. All of this is set up once, in the
 * constructor, as a factory that the list view calls whenever it needs a new cell.
 */
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;


namespace Questionnaire.Core.Pages
{
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
        public QuestionInteractivePage()
        {
            // InitializeComponent has to run before MainListView is used, because it is what loads
            // the page's markup and sets that field; assigning the template any earlier would hit
            // a null list view.
            InitializeComponent();


            // The factory runs once for each cell the list view creates, so every control below is
            // new for each cell. The local ListCommand helper turns a name into a path on the list
            // view itself: "EditSectionCommand" becomes "BindingContext.EditSectionCommand" with
            // MainListView as source, which resolves against the page's view model instead of the
            // row item.
            MainListView.ItemTemplate = new DataTemplate(() =>
            {
                // commands live on the page's view model, reached through the list view
                Binding ListCommand(string commandName) => new Binding("BindingContext." + commandName, source: MainListView);

                // section header
                var sectionLabel = new Label
                {
                    Style = FindResource<Style>("HeaderLabelStyle"),
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0, 3, 0, 0)
                };
                // The header grid holds three columns: the section label in the star column 0, so
                // it takes the spare width, then the N/A and edit buttons in auto-sized columns 1
                // and 2.
                Grid.SetColumn(sectionLabel, 0);
                sectionLabel.SetBinding(Label.TextProperty, "SectionHeader");
                var sectionTap = new TapGestureRecognizer();
                sectionTap.SetBinding(TapGestureRecognizer.CommandProperty, ListCommand("SectionLabelCommand"));
                // Binding "." passes the whole row item as the parameter, so the view model's
                // SectionLabelCommand knows which row's section was tapped; every command on this
                // page passes its parameter the same way.
                sectionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                sectionLabel.GestureRecognizers.Add(sectionTap);

                var sectionNAButton = new ImageButton { Style = FindResource<Style>("ButtonIconStyle") };
                Grid.SetColumn(sectionNAButton, 1);
                // The icon follows the item's SectionNA value through NAImageConverter, the same
                // converter that the question-level N/A button uses with NotApplicable.
                sectionNAButton.SetBinding(ImageButton.SourceProperty, new Binding("SectionNA", converter: FindResource<IValueConverter>("NAImageConverter")));
                sectionNAButton.SetBinding(ImageButton.CommandProperty, ListCommand("ChangeSectionNACommand"));
                sectionNAButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                // The edit icon is a fixed image and is not bound, unlike the N/A icons.
                var editSectionButton = new ImageButton { Style = FindResource<Style>("ButtonIconStyle"), Source = "edit.png" };
                Grid.SetColumn(editSectionButton, 2);
                editSectionButton.SetBinding(ImageButton.CommandProperty, ListCommand("EditSectionCommand"));
                editSectionButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                var headerGrid = new Grid
                {
                    Style = FindResource<Style>("QuestionHeaderStyle"),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    Children = { sectionLabel, sectionNAButton, editSectionButton }
                };
                // The whole header appears only when the item's DisplaySectionHeader is true, and
                // its background colour tracks SectionNA through SectionNABGColorConverter.
                headerGrid.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
                headerGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SectionNA", converter: FindResource<IValueConverter>("SectionNABGColorConverter")));

                // question
                var notApplicableButton = new ImageButton
                {
                    Style = FindResource<Style>("ButtonIcon28Style"),
                    VerticalOptions = LayoutOptions.Start
                };
                // The question grid has three auto-height rows. Columns are auto, a fixed 8 units,
                // and star: the N/A button goes in column 0, the coloured bar in column 1 and the
                // question text in column 2.
                Grid.SetRow(notApplicableButton, 0);
                Grid.SetColumn(notApplicableButton, 0);
                notApplicableButton.SetBinding(ImageButton.SourceProperty, new Binding("NotApplicable", converter: FindResource<IValueConverter>("NAImageConverter")));
                notApplicableButton.SetBinding(ImageButton.CommandProperty, ListCommand("ChangeNACommand"));
                notApplicableButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                var questionBar = new StackLayout();
                Grid.SetRow(questionBar, 0);
                Grid.SetColumn(questionBar, 1);
                // The bar has no children, so it shows only as a strip in the 8-unit column,
                // coloured by QuestionBarBackground.
                questionBar.SetBinding(VisualElement.BackgroundColorProperty, "QuestionBarBackground");

                var questionLabel = new Label { Style = FindResource<Style>("LabelWithThemeStyle") };
                Grid.SetRow(questionLabel, 0);
                Grid.SetColumn(questionLabel, 2);
                questionLabel.SetBinding(Label.TextProperty, "Question");
                var questionTap = new TapGestureRecognizer();
                // This recognizer has both a Tapped handler on the page and a bound command, so a
                // tap on the question text raises the event and also runs QuestionLabelCommand.
                questionTap.Tapped += TapGestureRecognizer_Tapped;
                questionTap.SetBinding(TapGestureRecognizer.CommandProperty, ListCommand("QuestionLabelCommand"));
                questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                questionLabel.GestureRecognizers.Add(questionTap);

                var integerValueLabel = new Label { Style = FindResource<Style>("LabelWithThemeStyle") };
                // Both labels and the layout that holds them bind to the same ShowIntegerAnswer
                // flag, so the whole answer line, value and unit together, shows or hides as one.
                integerValueLabel.SetBinding(Label.TextProperty, "IntegerValueReadOnly");
                integerValueLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowIntegerAnswer");
                var unitOfMeasureLabel = new Label { Style = FindResource<Style>("LabelWithThemeStyle") };
                unitOfMeasureLabel.SetBinding(Label.TextProperty, "UnitOfMeasure");
                unitOfMeasureLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowIntegerAnswer");
                var integerAnswerLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { integerValueLabel, unitOfMeasureLabel }
                };
                Grid.SetRow(integerAnswerLayout, 1);
                // The answer line sits in row 1 under the question text, in the same star column.
                Grid.SetColumn(integerAnswerLayout, 2);
                integerAnswerLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowIntegerAnswer");

                // The confirm buttons are at least 140 wide and sit at the top of their space.
                var confirmButtons = new BindableButtonGroup
                {
                    MinimumWidth = 140,
                    VerticalOptions = LayoutOptions.Start
                };
                confirmButtons.SetBinding(BindableButtonGroup.RadioOrientationProperty, "RadioOrientation");
                // These properties get constant values directly on the control rather than through
                // bindings or a style, so every row shows the same colours for selected,
                // unselected and unanswered states.
                confirmButtons.SetValue(BindableButtonGroup.UnansweredItemsDelimitedProperty, "0");
                confirmButtons.SetValue(BindableButtonGroup.UnansweredSelectedBackgroundColorProperty, Color.FromHex("#FFDF75"));
                confirmButtons.SetValue(BindableButtonGroup.SelectedBackgroundColorProperty, Color.FromHex("#B8E0B4"));
                confirmButtons.SetValue(BindableButtonGroup.UnselectedBackgroundColorProperty, Color.Silver);
                confirmButtons.SetValue(BindableButtonGroup.SelectedLabelColorProperty, Color.Black);
                confirmButtons.SetValue(BindableButtonGroup.UnselectedLabelColorProperty, Color.Black);
                // Two-way binding writes the user's choice back into the item's
                // ConfirmAnswerSelIndex, while the buttons themselves come from the item's
                // ConfirmChoices.
                confirmButtons.SetBinding(BindableButtonGroup.SelectedIndexProperty, new Binding("ConfirmAnswerSelIndex", BindingMode.TwoWay));
                confirmButtons.SetBinding(BindableButtonGroup.ItemsSourceProperty, "ConfirmChoices");

                var confirmLayout = new StackLayout { Children = { confirmButtons } };
                Grid.SetRow(confirmLayout, 2);
                Grid.SetColumn(confirmLayout, 0);
                // The confirm area is in row 2 and spans all three columns, so it starts at the
                // left edge under the N/A button rather than under the text.
                Grid.SetColumnSpan(confirmLayout, 3);
                // The confirm area is shown only for items whose ConfirmDefAnswer is true.
                confirmLayout.SetBinding(VisualElement.IsVisibleProperty, "ConfirmDefAnswer");

                var questionGrid = new Grid
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength (8, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                    },
                    Children = { notApplicableButton, questionBar, questionLabel, integerAnswerLayout, confirmLayout }
                };
                // The question grid takes the star column of the item grid, and the action strip
                // goes in the auto-width column on its right.
                Grid.SetColumn(questionGrid, 0);

                // question actions
                var requiredButton = new ImageButton { Style = FindResource<Style>("ButtonIconStyle") };
                Grid.SetColumn(requiredButton, 0);
                // The required icon has no command; it is shown only for Mandatory items, and its
                // image follows the item's Incomplete value through RequiredControlIconConverter.
                requiredButton.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: FindResource<IValueConverter>("RequiredControlIconConverter")));
                requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");

                var failedReasonButton = new ImageButton { Style = FindResource<Style>("ButtonIconStyle") };
                Grid.SetColumn(failedReasonButton, 1);
                // The failed-reason, notes and camera icons take their image file names from the
                // item, so each row can show a different icon for each of these states.
                failedReasonButton.SetBinding(ImageButton.SourceProperty, "FailedImageFile");
                failedReasonButton.SetBinding(ImageButton.CommandProperty, ListCommand("GotoFailedReasonCommand"));
                failedReasonButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                var notesButton = new ImageButton { Style = FindResource<Style>("ButtonIconStyle") };
                Grid.SetColumn(notesButton, 2);
                notesButton.SetBinding(ImageButton.SourceProperty, "NoteImageFile");
                notesButton.SetBinding(ImageButton.CommandProperty, ListCommand("GotoNotesCommand"));
                notesButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                var imageButton = new ImageButton { Style = FindResource<Style>("ButtonIconStyle") };
                Grid.SetColumn(imageButton, 3);
                imageButton.SetBinding(ImageButton.SourceProperty, "CameraImageFile");
                imageButton.SetBinding(ImageButton.CommandProperty, ListCommand("GotoImageCommand"));
                imageButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                // The quick-photo button has a fixed icon and sends its row item to
                // QuickPhotoCommand, alongside the separate GotoImageCommand on the camera icon.
                var quickPhotoButton = new ImageButton { Style = FindResource<Style>("ButtonIconStyle"), Source = "cameraflash.png" };
                Grid.SetColumn(quickPhotoButton, 4);
                quickPhotoButton.SetBinding(ImageButton.CommandProperty, ListCommand("QuickPhotoCommand"));
                quickPhotoButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                // There are five auto columns, one per icon in order, and the single 26-unit row
                // fixes the strip's height.
                var actionGrid = new Grid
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
                        new RowDefinition { Height = new GridLength(26, GridUnitType.Absolute) }
                    },
                    Children = { requiredButton, failedReasonButton, notesButton, imageButton, quickPhotoButton }
                };
                Grid.SetColumn(actionGrid, 1);

                var itemGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    Children = { questionGrid, actionGrid }
                };

                // The frame's background is the border colour, and the white stack inside covers
                // everything except the padding. With a FrameBorderWidth padding of 2, for
                // example, only a 2-unit ring of FrameBorderColor shows around the card.
                var itemFrame = new Frame
                {
                    Style = FindResource<Style>("ItemFrameStyle"),
                    Content = new StackLayout
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),
                        BackgroundColor = Color.White,
                        Children = { itemGrid }
                    }
                };
                itemFrame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
                itemFrame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");
                // ShowSection hides only the card. The header above it stays governed by
                // DisplaySectionHeader alone, so a header can stay visible while its section's
                // questions are hidden.
                itemFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowSection");

                // The cell's root is a white grid with one vertical stack, which places the header
                // bar directly above the question card.
                var cell = new ViewCell
                {
                    View = new Grid
                    {
                        Style = FindResource<Style>("CellGridStyle"),
                        BackgroundColor = Color.White,
                        Children =
                        {
                            new StackLayout
                            {
                                VerticalOptions = LayoutOptions.Fill,
                                Padding = new Thickness(0),
                                Children = { headerGrid, itemFrame }
                            }
                        }
                    }
                };

                // The list view uses the returned cell as the row and sets its binding context to
                // that row's item, which is what all the item-relative bindings above resolve
                // against.
                return cell;
            });
        }
    }
}
