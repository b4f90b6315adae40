/*
 * Builds the row template for a questionnaire list in code: each row has a section header strip
 * above a framed question with its NA toggle, colour bar, question text, optional text answer and
 * a row of action icons. Every visual property that changes per row is bound to the row's item,
 * which is the cell's binding context. Every command is bound to a command of the list view's own
 * binding context, with the item passed as the parameter. Styles and converters are fetched
 * through FindStaticResource, which checks the page's resources before the application's.
 */
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
        // Builds the list cell for a question together with its section header
        ViewCell LoadDataTemplate()
        {
            // The outer grid gives every row a white base under its CellGridStyle; each call
            // builds a new tree of controls, so no control is shared between rows.
            var cellGrid = new Grid
            {
                Style = (Style)FindStaticResource("CellGridStyle"),
                BackgroundColor = Color.White
            };

            // Stacks the section header above the question frame; zero padding keeps the header
            // flush with the frame below it.
            var cellStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0)
            };

            // Section header
            var sectionHeaderGrid = new Grid
            {
                Style = (Style)FindStaticResource("QuestionHeaderStyle"),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                }
            };
            // Every row builds a header, but it is shown only when the item's DisplaySectionHeader
            // is true, so the items decide which rows visibly open a section.
            sectionHeaderGrid.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
            // The header background is derived from SectionNA through SectionNABGColorConverter,
            // so it changes together with the section NA icon bound to the same property.
            sectionHeaderGrid.SetBinding(VisualElement.BackgroundColorProperty,
                                         new Binding("SectionNA",
                                                     converter: (IValueConverter)FindStaticResource("SectionNABGColorConverter")));

            // Section header label
            var sectionHeaderLabel = new Label
            {
                Style = (Style)FindStaticResource("HeaderLabelStyle"),
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 3, 0, 0)
            };
            // Column 0 is Star width, so the label takes whatever width the two Auto icon columns
            // leave.
            Grid.SetColumn(sectionHeaderLabel, 0);
            sectionHeaderLabel.SetBinding(Label.TextProperty, "SectionHeader");
            var sectionLabelTap = new TapGestureRecognizer();
            // The cell's binding context is the item, not the view model, so the command is
            // reached through MainListView's BindingContext; binding the parameter to "." hands
            // the tapped item itself to the command. Every command in this cell uses this same
            // pattern.
            sectionLabelTap.SetBinding(TapGestureRecognizer.CommandProperty,
                                       new Binding("BindingContext.SectionLabelCommand", source: MainListView));
            sectionLabelTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            sectionHeaderLabel.GestureRecognizers.Add(sectionLabelTap);
            sectionHeaderGrid.Children.Add(sectionHeaderLabel);

            // NA image button
            var sectionNAButton = new ImageButton
            {
                Style = (Style)FindStaticResource("ButtonIconStyle")
            };
            Grid.SetColumn(sectionNAButton, 1);
            // Uses the same NAImageConverter as the question NA button, so section and question NA
            // states show the same pair of icons.
            sectionNAButton.SetBinding(ImageButton.SourceProperty,
                                       new Binding("SectionNA",
                                                   converter: (IValueConverter)FindStaticResource("NAImageConverter")));
            sectionNAButton.SetBinding(ImageButton.CommandProperty,
                                       new Binding("BindingContext.ChangeSectionNACommand", source: MainListView));
            sectionNAButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            sectionHeaderGrid.Children.Add(sectionNAButton);

            // Edit image button
            var editSectionButton = new ImageButton
            {
                Style = (Style)FindStaticResource("ButtonIconStyle"),
                Source = "edit.png"
            };
            // Unlike the NA button, the edit icon is a fixed image and is not bound to the item.
            Grid.SetColumn(editSectionButton, 2);
            editSectionButton.SetBinding(ImageButton.CommandProperty,
                                         new Binding("BindingContext.EditSectionCommand", source: MainListView));
            editSectionButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            sectionHeaderGrid.Children.Add(editSectionButton);

            // Children of the stack appear in insertion order, so adding the header first keeps it
            // above the question frame.
            cellStackLayout.Children.Add(sectionHeaderGrid);

            // Question frame
            var questionFrame = new Frame
            {
                Style = (Style)FindStaticResource("ItemFrameStyle")
            };
            // The frame's padding and background act as a border: the inner stack is white, so
            // only the padding band shows FrameBorderColor. For example, a padding of 2 on every
            // side gives a 2-unit coloured ring around the white content.
            questionFrame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
            questionFrame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");
            // Visibility of the question body is bound separately from the header, so a row can
            // still show its section header while the question itself is hidden.
            questionFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowSection");

            var questionStackLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = Color.White
            };

            // Column 0 (Star) holds the question text area and column 1 (Auto) holds the action
            // icons, so the icons keep their natural width and the text wraps in the rest.
            var questionGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                }
            };

            // Question text area
            var questionTextGrid = new Grid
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
                    new ColumnDefinition { Width = new GridLength(8) },
                    new ColumnDefinition { Width = GridLength.Star },
                }
            };
            // The three columns of the text area are: an Auto column for the NA icon, a fixed
            // 8-unit column for the colour bar, and a Star column for the text.
            Grid.SetColumn(questionTextGrid, 0);

            // Img_NA
            var questionNAButton = new ImageButton
            {
                Style = (Style)FindStaticResource("ButtonIcon28Style"),
                VerticalOptions = LayoutOptions.Start
            };
            // VerticalOptions Start keeps the NA icon aligned with the top line of the question
            // when the text wraps.
            Grid.SetRow(questionNAButton, 0);
            Grid.SetColumn(questionNAButton, 0);
            // The icon is derived from the item's NotApplicable value; tapping runs
            // ChangeNACommand with the item.
            questionNAButton.SetBinding(ImageButton.SourceProperty,
                                        new Binding("NotApplicable",
                                                    converter: (IValueConverter)FindStaticResource("NAImageConverter")));
            questionNAButton.SetBinding(ImageButton.CommandProperty,
                                        new Binding("BindingContext.ChangeNACommand", source: MainListView));
            questionNAButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            questionTextGrid.Children.Add(questionNAButton);

            // Question bar
            var questionBar = new StackLayout();
            // The bar has no children, so only its bound background colour is visible: it appears
            // as a coloured 8-unit strip beside the question row.
            Grid.SetRow(questionBar, 0);
            Grid.SetColumn(questionBar, 1);
            questionBar.SetBinding(VisualElement.BackgroundColorProperty, "QuestionBarBackground");
            questionTextGrid.Children.Add(questionBar);

            // Question label
            var questionLabel = new Label
            {
                Style = (Style)FindStaticResource("LabelWithThemeStyle"),
                Text = "Enter your custom question"
            };
            // The bound Question value replaces the literal placeholder text once the cell has a
            // binding context.
            questionLabel.SetBinding(Label.TextProperty, "Question");
            Grid.SetRow(questionLabel, 0);
            Grid.SetColumn(questionLabel, 2);
            var questionLabelTap = new TapGestureRecognizer();
            // The recognizer has both a Tapped handler and a bound command, so one tap on the
            // question raises the handler and also executes QuestionLabelCommand with the item.
            questionLabelTap.Tapped += TapGestureRecognizer_Tapped;
            questionLabelTap.SetBinding(TapGestureRecognizer.CommandProperty,
                                        new Binding("BindingContext.QuestionLabelCommand", source: MainListView));
            questionLabelTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            questionLabel.GestureRecognizers.Add(questionLabelTap);
            questionTextGrid.Children.Add(questionLabel);

            // Text answer
            var textAnswerStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            // Placed in row 1 under the question text and in the same text column, and shown only
            // when ShowTextAnswer is true.
            Grid.SetRow(textAnswerStackLayout, 1);
            Grid.SetColumn(textAnswerStackLayout, 2);
            textAnswerStackLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowTextAnswer");

            var questionTextLabel = new Label
            {
                Style = (Style)FindStaticResource("LabelWithThemeStyle")
            };
            // QuestionText and then TextValue are stacked vertically in that order within the
            // answer area.
            questionTextLabel.SetBinding(Label.TextProperty, "QuestionText");
            textAnswerStackLayout.Children.Add(questionTextLabel);

            var textValueLabel = new Label
            {
                Style = (Style)FindStaticResource("LabelWithThemeStyle")
            };
            textValueLabel.SetBinding(Label.TextProperty, "TextValue");
            textAnswerStackLayout.Children.Add(textValueLabel);

            questionTextGrid.Children.Add(textAnswerStackLayout);
            questionGrid.Children.Add(questionTextGrid);

            // Question action buttons
            var questionButtonsGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(26) },
                }
            };
            // Five Auto columns side by side in a single row fixed at 26 units high, so the row of
            // icons stays that height whatever the icon images are.
            Grid.SetColumn(questionButtonsGrid, 1);

            // Required indicator
            var requiredButton = new ImageButton
            {
                Style = (Style)FindStaticResource("ButtonIconStyle")
            };
            Grid.SetColumn(requiredButton, 0);
            // The icon is chosen from Incomplete by RequiredControlIconConverter, but the button
            // is visible only when the question is Mandatory.
            requiredButton.SetBinding(ImageButton.SourceProperty,
                                      new Binding("Incomplete",
                                                  converter: (IValueConverter)FindStaticResource("RequiredControlIconConverter")));
            // This button has no command binding, so it only shows state.
            requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");
            questionButtonsGrid.Children.Add(requiredButton);

            // Failed reason
            var failedReasonButton = new ImageButton
            {
                Style = (Style)FindStaticResource("ButtonIconStyle")
            };
            Grid.SetColumn(failedReasonButton, 1);
            // The image path comes straight from the item's FailedImageFile, with no converter, so
            // the item supplies the file name.
            failedReasonButton.SetBinding(ImageButton.SourceProperty, "FailedImageFile");
            failedReasonButton.SetBinding(ImageButton.CommandProperty,
                                          new Binding("BindingContext.GotoFailedReasonCommand", source: MainListView));
            failedReasonButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            questionButtonsGrid.Children.Add(failedReasonButton);

            // Notes
            var notesButton = new ImageButton
            {
                Style = (Style)FindStaticResource("ButtonIconStyle")
            };
            Grid.SetColumn(notesButton, 2);
            // Like the failed-reason icon, the notes image is taken directly from an item
            // property, NoteImageFile.
            notesButton.SetBinding(ImageButton.SourceProperty, "NoteImageFile");
            notesButton.SetBinding(ImageButton.CommandProperty,
                                   new Binding("BindingContext.GotoNotesCommand", source: MainListView));
            notesButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            questionButtonsGrid.Children.Add(notesButton);

            // Img_Camera
            var cameraButton = new ImageButton
            {
                Style = (Style)FindStaticResource("ButtonIconStyle")
            };
            Grid.SetColumn(cameraButton, 3);
            // The camera icon is item-driven through CameraImageFile and opens GotoImageCommand,
            // while the quick photo icon next to it is a fixed image.
            cameraButton.SetBinding(ImageButton.SourceProperty, "CameraImageFile");
            cameraButton.SetBinding(ImageButton.CommandProperty,
                                    new Binding("BindingContext.GotoImageCommand", source: MainListView));
            cameraButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            questionButtonsGrid.Children.Add(cameraButton);

            // Quick photo
            var quickPhotoButton = new ImageButton
            {
                Style = (Style)FindStaticResource("ButtonIconStyle"),
                Source = "cameraflash.png"
            };
            Grid.SetColumn(quickPhotoButton, 4);
            // Quick photo passes the item to QuickPhotoCommand.
            quickPhotoButton.SetBinding(ImageButton.CommandProperty,
                                        new Binding("BindingContext.QuickPhotoCommand", source: MainListView));
            quickPhotoButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            questionButtonsGrid.Children.Add(quickPhotoButton);

            // Assembly runs from the inside out: icons grid into question grid, then into the
            // white stack, then into the frame, then into the cell stack and finally into the
            // outer grid.
            questionGrid.Children.Add(questionButtonsGrid);
            questionStackLayout.Children.Add(questionGrid);
            questionFrame.Content = questionStackLayout;
            cellStackLayout.Children.Add(questionFrame);
            cellGrid.Children.Add(cellStackLayout);

            // The ViewCell wraps the outer grid; item-driven values appear only once the list
            // assigns an item as the binding context.
            return new ViewCell { View = cellGrid };
        }

        // Looks up a resource on the page first, then in the application resources
        object FindStaticResource(string key)
        {
            // A key in the page's own resources takes precedence over one with the same key in the
            // application's resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            // The ResourceDictionary indexer throws for a key it does not contain, so a key absent
            // from both dictionaries fails here. A found value of the wrong type fails at the
            // caller's cast to Style or IValueConverter.
            return Application.Current.Resources[key];
        }
    }
}
