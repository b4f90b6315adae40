/*
 * Wires the page's question list. ShowQuestions merges a cell dictionary into the page resources
 * and builds a template selector from that dictionary's templates and from builders in this class.
 * It then binds the items to QuestionList and adds swipe templates and a Section Menu toolbar
 * item. CreateGridQuestionCell wraps one question in a one-by-one BindableQuestionGroup and
 * forwards its note, checkbox and radio events; CreateSwipeTemplate with CreateSwipeAction makes
 * the right-swipe buttons, and CreateQuestionCell builds the PDF row. Commands bind through
 * MainListView.BindingContext with the row item as parameter, and styles and converters are found
 * on the page first, then on the application.
 */
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Models;
using Questionnaire.Core.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    // The list shows the view model's questions, each with the CustomDataTemplate cell of its answerControl (with the
    // converters of Converters.xaml and the app's styles, which some cells index on the dictionary itself); the XAML's
    // own cell (question, canvas button, required icon) is the Canvas cell. Checkbox, GridLabel, GridRadio and GridComment
    // (its note button opens the notes), which only the grid control draws, get a cell holding a BindableQuestionGroup
    // of the one question; Multi-Select takes the
    // page's own LoadDataTemplate (answer text, a button for ShowMultiSelectCommand). Swiping right shows the question's
    // options (N/A, failed, forward to next), swiping left removes note/photos or quick-accepts; the toolbar
    // opens the section menu (jump to a question).
    public partial class QuestionPage
    {
        // The XamlC loader PdfCellTemplateLoader (QuestionPage.PdfCellLoader.cs) is the only loader no holder piece is left for: its parentValues.
        sealed partial class PdfCellTemplateLoader
        {
            internal object[] parentValues;
        }

        /// <summary>
        /// Must run once, while MainListView.ItemTemplate still holds the XAML's own template,
        /// because that template is captured as CanvasControl. A second call would make the
        /// selector its own canvas template, and would also add a second merged dictionary and a
        /// second Section Menu item.
        /// </summary>
        void ShowQuestions()
        {
            var cells = new CustomDataTemplate { new Converters(), Application.Current.Resources };
            // Merging cells into the page resources lets GetResource and FindStyle, which search
            // the page first, find entries defined in it.
            Resources.MergedDictionaries.Add(cells);
            // Each keyed template is read out of cells once, here, and shared by every row using
            // that answer control; the selector picks one per item. PdfControl,
            // GridQuestionControl, MultiSelectControl and SignatureControl are instead factory
            // templates that call a method each time a cell is created.
            MainListView.ItemTemplate = new QuestionInteractiveTemplateSelector
            {
                LabelControl = (DataTemplate)cells["LabelControl"],
                HyperlinkControl = (DataTemplate)cells["HyperlinkControl"],
                CanvasControl = MainListView.ItemTemplate,
                CanvasViewControl = (DataTemplate)cells["CanvasViewControl"],
                GridControl = (DataTemplate)cells["GridControl"],
                PdfControl = new DataTemplate(CreateQuestionCell),
                RadioControl = (DataTemplate)cells["RadioControl"],
                DropdownControl = (DataTemplate)cells["DropdownControl"],
                TextboxControl = (DataTemplate)cells["TextboxControl"],
                EditorControl = (DataTemplate)cells["EditorControl"],
                FloatControl = (DataTemplate)cells["FloatControl"],
                NumberControl = (DataTemplate)cells["NumberControl"],
                FormulaControl = (DataTemplate)cells["FormulaControl"],
                DynamicExpressionControl = (DataTemplate)cells["DynamicExpressionControl"],
                UserDefinedControl = (DataTemplate)cells["UserDefinedControl"],
                ImageControl = (DataTemplate)cells["ImageControl"],
                RangeTextControl = (DataTemplate)cells["RangeTextControl"],
                TimestampControl = (DataTemplate)cells["TimestampControl"],
                GridQuestionControl = new DataTemplate(CreateGridQuestionCell),
                MultiSelectControl = new DataTemplate(LoadDataTemplate),
                SignatureControl = new DataTemplate(CreateSignatureQuestionCell),
            };
            // The path resolves against the list's binding context, so the rows are whatever
            // QuestionList that context exposes, and the list follows a replaced collection when
            // the property raises change notification.
            MainListView.SetBinding(SfListView.ItemsSourceProperty, "QuestionList");
            MainListView.AllowSwiping = true;
            // The left swipe shows a QuestionOptions view created from its type; the right swipe
            // shows the Remove Note/Photo and Q/A buttons built below.
            MainListView.LeftSwipeTemplate = new DataTemplate(typeof(QuestionOptions));
            MainListView.RightSwipeTemplate = CreateSwipeTemplate();
            // The command path resolves against the binding context the toolbar item receives from
            // the page, so SectionMenuCommand must live on the page's view model.
            var menu = new ToolbarItem { Text = "Section Menu" };
            menu.SetBinding(MenuItem.CommandProperty, "SectionMenuCommand");
            ToolbarItems.Add(menu);
        }

        /// <summary>
        /// Builds the cell for grid-style questions: a bold label above a one-by-one
        /// BindableQuestionGroup that shows just this row's item.
        /// </summary>
        ViewCell CreateGridQuestionCell()
        {
            var question = new Label { FontAttributes = FontAttributes.Bold };
            question.SetBinding(Label.TextProperty, "Question");
            var group = new BindableQuestionGroup { NumberOfRows = 1, NumberOfColumns = 1 };
            // The list's binding context is cast to QuestionViewModel and GotoNotesCommand runs
            // with the group's item; a context of another type throws InvalidCastException.
            group.GotoComment += (sender, item) => ((QuestionViewModel)MainListView.BindingContext).GotoNotesCommand.Execute(item);
            // The sender is cast to QuestionCellModel, so row items reaching this cell must be of
            // that type; the checkbox state is written straight into CheckValue.
            group.UpdateCheckbox += (sender, isChecked) => ((QuestionCellModel)sender).CheckValue = isChecked;
            // The index is stored before UpdateData is called, so the item's own update already
            // sees the new RadioButtonSelection.
            group.UpdateRadioSelection += (sender, index) =>
            {
                var item = (QuestionCellModel)sender;
                item.RadioButtonSelection = index;
                item.UpdateData();
            };
            var cell = new ViewCell { View = new StackLayout { Children = { question, group } } };
            // Cells are reused across rows, so on every binding-context change the group gets a
            // fresh one-element array. For example, a cell moved from question A to question B
            // then shows only B.
            cell.BindingContextChanged += (sender, e) => group.ItemsSource = new[] { cell.BindingContext };
            return cell;
        }

        /// <summary>
        /// swipe template of the question list: remove note/photo and quick accept
        /// </summary>
        private DataTemplate CreateSwipeTemplate()
        {
            // The factory runs once per swipe view the list creates, so each swiped row gets its
            // own layout and buttons.
            return new DataTemplate(() =>
            {
                var swipeLayout = new StackLayout
                {
                    Style = FindStyle("SwipeStackLayoutStyle"),
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center
                };

                // The paths begin with BindingContext because their source is MainListView:
                // "BindingContext.QuickAcceptCommand" resolves to the page-level command
                // MainListView.BindingContext.QuickAcceptCommand, not to a property of the row.
                swipeLayout.Children.Add(CreateSwipeAction("Remove Note/Photo", Color.Red, "BindingContext.RemoveCommentAndPhotoCommand"));
                swipeLayout.Children.Add(CreateSwipeAction("Q/A", Color.Green, "BindingContext.QuickAcceptCommand"));

                return swipeLayout;
            });
        }

        private View CreateSwipeAction(string text, Color textColor, string commandPath)
        {
            var actionButton = new Button
            {
                Text = text,
                Style = FindStyle("SwipeButtonTextStyle"),
                TextColor = textColor
            };
            // The command comes from the list's context, while the parameter "." is the button's
            // own binding context, the swiped row's item, so one shared command knows which
            // question to act on.
            actionButton.SetBinding(Button.CommandProperty, new Binding(commandPath, source: MainListView));
            actionButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

            // The button sits on a light-gray inner grid wrapped in an outer grid, both styled
            // with SwipeCellGridStyle; a missing style leaves that grid unstyled.
            var innerGrid = new Grid
            {
                Style = FindStyle("SwipeCellGridStyle"),
                BackgroundColor = Color.LightGray
            };
            innerGrid.Children.Add(actionButton);

            var outerGrid = new Grid
            {
                Style = FindStyle("SwipeCellGridStyle")
            };
            outerGrid.Children.Add(innerGrid);

            return outerGrid;
        }

        /// <summary>
        /// Searches the page resources, merged dictionaries included, then the application's. It
        /// returns null when the key is missing in both or when the value found is not a Style. The
        /// first hit stops the search, so a page entry of another type is never followed by a look
        /// in the application resources.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }

            return null;
        }

        // The PDF cell with its original-form button, moved from the left-out Questionnaire.Core QuestionInteractivePage piece.
        // Looks up a resource on the page first, then on the application
        private T GetResource<T>(string key)
        {
            // Same lookup order as FindStyle, but the value is cast with (T), so a value of
            // another type throws InvalidCastException instead of giving null. A missing key
            // returns default(T), which is null for styles and converters.
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return (T)value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return (T)value;
            }
            return default(T);
        }

        // Builds the cell of a question row: an optional section header and the question frame
        private ViewCell CreateQuestionCell()
        {
            // Factory for PdfControl: a white grid holding a stack with a section header grid
            // above the question frame. Every command binds through MainListView's binding context
            // with the row item as parameter.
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
            // The header appears only when DisplaySectionHeader is true, and its background is
            // SectionNA run through SectionNABGColorConverter. Its columns hold the title (star),
            // then the section N/A and edit icons sized to content.
            headerGrid.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
            headerGrid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("SectionNA", converter: GetResource<IValueConverter>("SectionNABGColorConverter")));
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var headerLabel = new Label();
            Grid.SetColumn(headerLabel, 0);
            headerLabel.SetBinding(Label.TextProperty, "SectionHeader");
            headerLabel.Style = GetResource<Style>("HeaderLabelStyle");
            headerLabel.BackgroundColor = Color.Transparent;
            headerLabel.Padding = new Thickness(0, 3, 0, 0);
            var headerTap = new TapGestureRecognizer();
            // Tapping the section title runs SectionLabelCommand with the row item.
            headerTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.SectionLabelCommand", source: MainListView));
            headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            headerLabel.GestureRecognizers.Add(headerTap);
            headerGrid.Children.Add(headerLabel);

            var sectionNAButton = new ImageButton();
            Grid.SetColumn(sectionNAButton, 1);
            // The icon image follows SectionNA through NAImageConverter; tapping runs
            // ChangeSectionNACommand, a separate command from the per-question ChangeNACommand
            // below.
            sectionNAButton.SetBinding(ImageButton.SourceProperty,
                new Binding("SectionNA", converter: GetResource<IValueConverter>("NAImageConverter")));
            sectionNAButton.Style = GetResource<Style>("ButtonIconStyle");
            sectionNAButton.SetBinding(ImageButton.CommandProperty,
                new Binding("BindingContext.ChangeSectionNACommand", source: MainListView));
            sectionNAButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            headerGrid.Children.Add(sectionNAButton);

            var editSectionButton = new ImageButton();
            Grid.SetColumn(editSectionButton, 2);
            editSectionButton.Source = "edit.png";
            editSectionButton.Style = GetResource<Style>("ButtonIconStyle");
            editSectionButton.SetBinding(ImageButton.CommandProperty,
                new Binding("BindingContext.EditSectionCommand", source: MainListView));
            editSectionButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            headerGrid.Children.Add(editSectionButton);

            cellStack.Children.Add(headerGrid);

            // Question frame
            var questionFrame = new Frame
            {
                Style = GetResource<Style>("ItemFrameStyle")
            };
            // ShowSection hides the whole question frame. The frame's padding and background come
            // from FrameBorderWidth and FrameBorderColor, and because questionStack inside is
            // white, that padding shows as a coloured border of that width.
            questionFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowSection");
            questionFrame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
            questionFrame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");

            var questionStack = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = Color.White
            };

            var questionGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            Grid.SetColumn(questionGrid, 0);
            // Columns: 30 units for the N/A icon, an 8-unit gap left empty, the question text
            // taking the rest, then the PDF, required and original-form icons each sized to
            // content.
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var notApplicableButton = new ImageButton();
            Grid.SetColumn(notApplicableButton, 0);
            notApplicableButton.SetBinding(ImageButton.SourceProperty,
                new Binding("NotApplicable", converter: GetResource<IValueConverter>("NAImageConverter")));
            notApplicableButton.Style = GetResource<Style>("ButtonIcon28Style");
            notApplicableButton.SetBinding(ImageButton.CommandProperty,
                new Binding("BindingContext.ChangeNACommand", source: MainListView));
            notApplicableButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            // Start alignment keeps the N/A icon at the top when a long question wraps onto
            // several lines.
            notApplicableButton.VerticalOptions = LayoutOptions.Start;
            questionGrid.Children.Add(notApplicableButton);

            var questionLabel = new Label();
            Grid.SetColumn(questionLabel, 2);
            questionLabel.SetBinding(Label.TextProperty, "Question");
            questionLabel.Style = GetResource<Style>("LabelWithThemeStyle");
            questionGrid.Children.Add(questionLabel);

            var pdfButton = new ImageButton();
            Grid.SetColumn(pdfButton, 3);
            // The PDF icon's image comes from CanvasImageFile; tapping runs GotoPdfCommand with
            // the row item.
            pdfButton.SetBinding(ImageButton.SourceProperty, "CanvasImageFile");
            pdfButton.Style = GetResource<Style>("ButtonIconStyle");
            pdfButton.SetBinding(ImageButton.CommandProperty,
                new Binding("BindingContext.GotoPdfCommand", source: MainListView));
            pdfButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            questionGrid.Children.Add(pdfButton);

            var requiredButton = new ImageButton();
            Grid.SetColumn(requiredButton, 4);
            requiredButton.SetBinding(ImageButton.SourceProperty,
                new Binding("Incomplete", converter: GetResource<IValueConverter>("RequiredControlIconConverter")));
            requiredButton.Style = GetResource<Style>("ButtonIconStyle");
            // Shown only for Mandatory questions; its image follows Incomplete through
            // RequiredControlIconConverter and it has no command, so it only signals state.
            requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");
            questionGrid.Children.Add(requiredButton);

            var originalFormButton = new ImageButton();
            Grid.SetColumn(originalFormButton, 5);
            originalFormButton.Source = "getorigform.png";
            originalFormButton.Style = GetResource<Style>("ButtonIconStyle");
            // The image is fixed; tapping runs GetOriginalFormCommand with the row item.
            originalFormButton.SetBinding(ImageButton.CommandProperty,
                new Binding("BindingContext.GetOriginalFormCommand", source: MainListView));
            originalFormButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            questionGrid.Children.Add(originalFormButton);

            // Nesting from the inside out: the question grid goes in the white stack, the stack
            // becomes the frame's content, and the frame goes under the header in the cell stack.
            questionStack.Children.Add(questionGrid);
            questionFrame.Content = questionStack;
            cellStack.Children.Add(questionFrame);
            cellGrid.Children.Add(cellStack);

            return new ViewCell { View = cellGrid };
        }
    }
}
