/*
 * Builds in code the list row for one question: an optional section header, the question text with
 * an optional range answer, and a strip of action icons, all in one ViewCell. Data bindings carry
 * no source, so they resolve against the cell's binding context, the row item. Command bindings
 * use MainListView as their source and a "BindingContext." path, so they resolve on the list's
 * binding context and pass the row item as the parameter. Styles and converters are fetched by
 * key, from the page resources first and then from the application resources. The helpers below
 * keep that binding pattern the same for every button and tap.
 */
using System;
using Syncfusion.XForms.ComboBox;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
        /// <summary>
        /// Each call creates a new control tree: cellGrid holds cellLayout, which stacks the
        /// section header grid above itemFrame; the frame wraps the question grid and the action
        /// grid side by side. Resource keys are looked up during the call, so a missing key or a
        /// resource of the wrong type throws here, not at render time.
        /// </summary>
        private ViewCell CreateQuestionCell()
        {
            // Section header row
            var sectionHeaderLabel = new Label
            {
                Style = (Style)FindCellResource("HeaderLabelStyle"),
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 3, 0, 0)
            };
            sectionHeaderLabel.SetBinding(Label.TextProperty, "SectionHeader");
            // Tapping the header text sends SectionLabelCommand with the row item as its
            // parameter.
            sectionHeaderLabel.GestureRecognizers.Add(CreateListViewTap("BindingContext.SectionLabelCommand"));

            var sectionNAButton = new ImageButton
            {
                Style = (Style)FindCellResource("ButtonIconStyle")
            };
            sectionNAButton.SetBinding(ImageButton.SourceProperty,
                new Binding("SectionNA", converter: (IValueConverter)FindCellResource("NAImageConverter")));
            BindListViewCommand(sectionNAButton, "BindingContext.ChangeSectionNACommand");

            var editSectionButton = new ImageButton
            {
                Source = "edit.png",
                Style = (Style)FindCellResource("ButtonIconStyle")
            };
            BindListViewCommand(editSectionButton, "BindingContext.EditSectionCommand");

            var sectionHeaderGrid = new Grid
            {
                Style = (Style)FindCellResource("QuestionHeaderStyle")
            };
            // The same SectionNA value drives both the header icon and the header background
            // through two different converters, so the two always change together.
            sectionHeaderGrid.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
            sectionHeaderGrid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("SectionNA", converter: (IValueConverter)FindCellResource("SectionNABGColorConverter")));
            // The star column takes the remaining width, so the two icon buttons keep their
            // natural size at the right edge.
            sectionHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            sectionHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            sectionHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            sectionHeaderGrid.Children.Add(sectionHeaderLabel, 0, 0);
            sectionHeaderGrid.Children.Add(sectionNAButton, 1, 0);
            sectionHeaderGrid.Children.Add(editSectionButton, 2, 0);

            // Question text and range answer
            var questionNAButton = new ImageButton
            {
                Style = (Style)FindCellResource("ButtonIcon28Style"),
                VerticalOptions = LayoutOptions.Start
            };
            // This icon reflects the question's own NotApplicable flag, separate from the
            // section-level SectionNA above.
            questionNAButton.SetBinding(ImageButton.SourceProperty,
                new Binding("NotApplicable", converter: (IValueConverter)FindCellResource("NAImageConverter")));
            BindListViewCommand(questionNAButton, "BindingContext.ChangeNACommand");

            var questionBar = new StackLayout();
            // The empty StackLayout shows only its background colour; placed in the fixed 8-unit
            // column, it draws a coloured strip between the N/A button and the question text.
            questionBar.SetBinding(VisualElement.BackgroundColorProperty, "QuestionBarBackground");

            var questionLabel = new Label
            {
                Style = (Style)FindCellResource("LabelWithThemeStyle")
            };
            questionLabel.SetBinding(Label.TextProperty, "Question");
            var questionTap = CreateListViewTap("BindingContext.QuestionLabelCommand");
            // The tap both runs the bound QuestionLabelCommand and raises the page's own Tapped
            // handler.
            questionTap.Tapped += TapGestureRecognizer_Tapped;
            questionLabel.GestureRecognizers.Add(questionTap);

            var rangeSeparatorLabel = new Label
            {
                Text = "-",
                Margin = new Thickness(0, -3, 0, 0),
                Style = (Style)FindCellResource("LabelWithThemeStyle"),
                FontSize = 20,
                FontAttributes = FontAttributes.Bold
            };
            // The parent rangeLayout is bound to the same flag, so the dash is hidden whenever the
            // range row is hidden.
            rangeSeparatorLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowRangeTextAnswer");

            var rangeLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            rangeLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowRangeTextAnswer");
            // Children read left to right as from, unit, dash, to, unit: with RangeTextFrom "10",
            // RangeTextTo "20" and UnitOfMeasure "kg", the row shows 10 kg - 20 kg.
            rangeLayout.Children.Add(CreateRangeLabel("RangeTextFrom"));
            rangeLayout.Children.Add(CreateRangeLabel("UnitOfMeasure"));
            rangeLayout.Children.Add(rangeSeparatorLabel);
            rangeLayout.Children.Add(CreateRangeLabel("RangeTextTo"));
            rangeLayout.Children.Add(CreateRangeLabel("UnitOfMeasure"));

            var questionGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
            questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            questionGrid.Children.Add(questionNAButton, 0, 0);
            questionGrid.Children.Add(questionBar, 1, 0);
            questionGrid.Children.Add(questionLabel, 2, 0);
            // The range row sits in column 2 under the question text, so it lines up with the text
            // rather than with the N/A button.
            questionGrid.Children.Add(rangeLayout, 2, 1);

            // Action icons
            var mandatoryButton = new ImageButton
            {
                Style = (Style)FindCellResource("ButtonIconStyle")
            };
            // The icon image follows Incomplete; the button is only visible for rows whose
            // Mandatory flag is true.
            mandatoryButton.SetBinding(ImageButton.SourceProperty,
                new Binding("Incomplete", converter: (IValueConverter)FindCellResource("RequiredControlIconConverter")));
            mandatoryButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");

            // These three images come from row properties, not fixed files, so each row can show
            // its own state icons.
            var failedReasonButton = CreateActionButton("FailedImageFile", "BindingContext.GotoFailedReasonCommand");
            var notesButton = CreateActionButton("NoteImageFile", "BindingContext.GotoNotesCommand");
            var imageButton = CreateActionButton("CameraImageFile", "BindingContext.GotoImageCommand");

            var quickPhotoButton = new ImageButton
            {
                Source = "cameraflash.png",
                Style = (Style)FindCellResource("ButtonIconStyle")
            };
            BindListViewCommand(quickPhotoButton, "BindingContext.QuickPhotoCommand");

            var actionGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            // One Auto column for each of the five buttons placed below at indices 0 to 4; adding
            // a button needs another column here.
            for (int i = 0; i < 5; i++)
            {
                actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            // A single fixed 26-unit row keeps every icon the same height whatever the image size.
            actionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });
            actionGrid.Children.Add(mandatoryButton, 0, 0);
            actionGrid.Children.Add(failedReasonButton, 1, 0);
            actionGrid.Children.Add(notesButton, 2, 0);
            actionGrid.Children.Add(imageButton, 3, 0);
            actionGrid.Children.Add(quickPhotoButton, 4, 0);

            var itemGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            // The question grid takes the remaining width, while the action icons keep their
            // natural width at the right.
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            itemGrid.Children.Add(questionGrid, 0, 0);
            itemGrid.Children.Add(actionGrid, 1, 0);

            var itemLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = Color.White
            };
            itemLayout.Children.Add(itemGrid);

            var itemFrame = new Frame
            {
                Style = (Style)FindCellResource("ItemFrameStyle"),
                Content = itemLayout
            };
            // The frame's padding and background are bound to the row, and the white itemLayout
            // covers its centre, so only a border whose width and colour come from
            // FrameBorderWidth and FrameBorderColor shows around the question.
            itemFrame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
            itemFrame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");
            // ShowSection hides only the question frame; the header keeps its own
            // DisplaySectionHeader binding, so a row can show its section header without its
            // question.
            itemFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowSection");

            var cellLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0)
            };
            cellLayout.Children.Add(sectionHeaderGrid);
            cellLayout.Children.Add(itemFrame);

            var cellGrid = new Grid
            {
                Style = (Style)FindCellResource("CellGridStyle"),
                BackgroundColor = Color.White
            };
            cellGrid.Children.Add(cellLayout);

            return new ViewCell { View = cellGrid };
        }

        /// <summary>
        /// Every range label is bound to ShowRangeTextAnswer, as is its parent layout, so the
        /// labels and the layout hide together.
        /// </summary>
        private Label CreateRangeLabel(string textPath)
        {
            var label = new Label
            {
                Style = (Style)FindCellResource("LabelWithThemeStyle")
            };
            label.SetBinding(Label.TextProperty, textPath);
            label.SetBinding(VisualElement.IsVisibleProperty, "ShowRangeTextAnswer");
            return label;
        }

        /// <summary>
        /// Pairs a row-bound image path with a list-level command, using the same parameter rule as
        /// the other buttons.
        /// </summary>
        private ImageButton CreateActionButton(string sourcePath, string commandPath)
        {
            var button = new ImageButton
            {
                Style = (Style)FindCellResource("ButtonIconStyle")
            };
            button.SetBinding(ImageButton.SourceProperty, sourcePath);
            BindListViewCommand(button, commandPath);
            return button;
        }

        /// <summary>
        /// The command path is resolved on MainListView because the button's own binding context is
        /// the row item; the "." binding passes that item as the parameter, so the handler knows
        /// which row was tapped.
        /// </summary>
        private void BindListViewCommand(ImageButton button, string commandPath)
        {
            button.SetBinding(ImageButton.CommandProperty, new Binding(commandPath, source: MainListView));
            button.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
        }

        /// <summary>
        /// The same command and parameter binding as BindListViewCommand, for tap gestures on
        /// labels, which have no Command property.
        /// </summary>
        private TapGestureRecognizer CreateListViewTap(string commandPath)
        {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: MainListView));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            return tap;
        }

        /// <summary>
        /// Page resources win over application resources with the same key. If neither holds the
        /// key, the application ResourceDictionary indexer throws KeyNotFoundException; the null
        /// check lets pages with no resource dictionary fall through to the application lookup.
        /// </summary>
        private object FindCellResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
