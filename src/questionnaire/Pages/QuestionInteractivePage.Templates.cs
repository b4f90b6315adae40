/*
 * Builds the question list's cell templates in code and supplies the resource lookups they rely
 * on. ShowQuestions hooks the list up to QuestionList. Each template built here is a DataTemplate
 * whose lambda runs once for every cell created, and it reads MainListView at that moment as the
 * source of its command bindings, so commands come from the list's BindingContext while the
 * parameter is the row's item. The lookup helpers differ on a missing key: FindResource and
 * GetTemplateResource check Resources and then the application's, and throw if neither has the
 * key, while FindResource<T> returns default.
 */
using System;
using System.Diagnostics;
using Questionnaire.Core.CustomControls;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    // The list shows the view model's questions, each in the cell of LoadDataTemplate (section header with its
    // commands, question with its N/A, failed, note and photo buttons; its converters come from Converters.xaml, its
    // styles from the app); tapping a question adds or removes its answer control (TapGestureRecognizer_Tapped).
    public partial class QuestionInteractivePage
    {
        /// <summary>
        /// The resources are merged first, then the template is set, then the items are bound, so
        /// converter lookups made while cells are built can already find the merged entries.
        /// </summary>
        void ShowQuestions()
        {
            // A new Converters dictionary is added on each call, so calling this twice merges two
            // copies.
            Resources.MergedDictionaries.Add(new Converters());
            // The template is built by LoadDataTemplate, a factory invoked once per cell the list
            // creates.
            MainListView.ItemTemplate = new DataTemplate(LoadDataTemplate);
            // Binds to QuestionList on the page's BindingContext by path, so replacing that list
            // on the view model replaces the rows shown.
            MainListView.SetBinding(SfListView.ItemsSourceProperty, "QuestionList");
        }

        // Moved from questionnaire/Pages/QuestionInteractivePage.MakeDataTemplateConstructor.cs (its ctor, a repeat, calls MakeDataTemplate).

        void MakeDataTemplate()
        {
            // Replaces the list's item template with a cell holding one Failed Inspection button.
            // It is nested as StackLayout, then Grid, then failedGrid, then button, and the outer
            // two layers share SwipeCellGridStyle.
            MainListView.ItemTemplate = new DataTemplate(() =>
            {
                var failedGrid = new Grid {
                    Style = (Style)FindResource ("SwipeCellGridStyle"),
                };
                // The grid's background follows the item's InspectionFailed value through
                // FailedBGColorConverter, and the button's text color below follows the same value
                // through FailedTextColorConverter, so both change together.
                failedGrid.SetBinding (VisualElement.BackgroundColorProperty,
                    new Binding ("InspectionFailed",
                        converter: (IValueConverter)FindResource ("FailedBGColorConverter")));

                var failedButton = new Button {
                    Text = "Failed Inspection",
                    Style = (Style)FindResource ("SwipeButtonTextStyle"),
                };
                failedButton.SetBinding (Button.TextColorProperty,
                    new Binding ("InspectionFailed",
                        converter: (IValueConverter)FindResource ("FailedTextColorConverter")));
                // source: MainListView is read when the cell is built, so the list must exist by
                // then; the command is FailedInspectionCommand on the list's BindingContext, and
                // "." passes the row's item.
                failedButton.SetBinding (Button.CommandProperty,
                    new Binding ("BindingContext.FailedInspectionCommand", source: MainListView));
                failedButton.SetBinding (Button.CommandParameterProperty, new Binding ("."));

                failedGrid.Children.Add (failedButton);

                return
                    new StackLayout
                {
                    Style = (Style)FindResource ("SwipeStackLayoutStyle"),
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center,
                    Children = {
                        new Grid {
                            Style = (Style)FindResource ("SwipeCellGridStyle"),
                            Children = {
                                failedGrid
                            }}}};
            });
        }

        /// <summary>
        /// Checks the page's own Resources first, then falls back to the application's; the indexer
        /// throws KeyNotFoundException when the application lacks the key as well.
        /// </summary>
        object FindResource (string key)
        {
            if (Resources.TryGetValue (key, out var value))
                return value;
            return Application.Current.Resources [key];
        }

        // Moved from questionnaire/Pages/QuestionInteractivePage.IntegerCellConstructor.cs.

        private T FindResource<T>(string key)
        {
            // Unlike FindResource, this version tolerates null dictionaries and a missing
            // Application.Current, and returns default(T) when the key is absent. A value of
            // another type still throws InvalidCastException on the cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return (T)value;
            return default(T);
        }

        // Moved from questionnaire/Pages/QuestionInteractivePage.FormInstanceVariant.cs.
        private bool EventsSet = false;
		private string now()
		{
            // Formats the current UTC time with milliseconds, writing the day and hour with
            // nothing between them; with no culture passed, '/' and ':' become the current
            // culture's date and time separators.
            return DateTime.UtcNow.ToString("yyyy/MM/ddHH:mm:ss.fff");
		}
        private class Alert
        {

        }
        public void _addItem_Clicked(Object sender, String delayed_parentValue) {
            // Debug.WriteLine is compiled only into DEBUG builds, so in a release build this
            // handler and the two below do nothing.
            Debug.WriteLine("Marker: QuestionInteractivePage._addItem_Clicked");
        }
        public void HandleCompleteMessage(Object sender, String parentValue) {
            Debug.WriteLine("Marker: QuestionInteractivePage.HandleCompleteMessage");
        }
        private void DoSave() {
           Debug.WriteLine("Marker: QuestionInteractivePage.DoSave");
        }

        // Moved from questionnaire/Pages/QuestionInteractivePage.DeviceOrientation.cs.
        //Current cell tapped
        private ViewCell _ViewCellTapped = null;
       
        /// <summary>
        /// Read-only access to _ViewCellTapped, which is null until it is assigned.
        /// </summary>
        public ViewCell ViewCellTapped
        {
            get { return _ViewCellTapped; }
        }
        public void ScrollToFocusEntry(Entry entryA, bool animated)
        {
        }

        // Moved from questionnaire/Pages/QuestionInteractivePage.ActivityStreamAlias.cs.
        #region Private Fields
        private bool isRefreshing = false;
        private double screenWidth;
        private double screenHeight;
        
        private bool _refreshIndicatorReruired;
        
        #endregion

        /// <summary>
        /// Same lookup order as FindResource, cast to T: the page's Resources, then the
        /// application's. The indexer throws when the key is in neither, and the cast throws on a
        /// wrong type.
        /// </summary>
        private T GetTemplateResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds the cell for a float question: a section header row with label, N/A and edit
        /// buttons, above a framed line showing the question, its FloatValue and its UnitOfMeasure.
        /// </summary>
        private DataTemplate CreateFloatQuestionItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var sectionHeaderGrid = new Grid
                {
                    Style = GetTemplateResource<Style>("QuestionHeaderStyle"),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                sectionHeaderGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
                // The header's background and the N/A icon below both follow SectionNA, through
                // SectionNABGColorConverter and NAImageConverter, so marking a section N/A changes
                // both.
                sectionHeaderGrid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("SectionNA", converter: GetTemplateResource<IValueConverter>("SectionNABGColorConverter")));

                var sectionHeaderLabel = new Label
                {
                    Style = GetTemplateResource<Style>("HeaderLabelStyle"),
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0, 3, 0, 0)
                };
                Grid.SetColumn(sectionHeaderLabel, 0);
                sectionHeaderLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
                var sectionLabelTap = new TapGestureRecognizer();
                // Tapping the section title runs SectionLabelCommand on the list's BindingContext
                // with the row's item; the N/A and edit buttons below call ChangeSectionNACommand
                // and EditSectionCommand in the same way.
                sectionLabelTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.SectionLabelCommand", source: MainListView));
                sectionLabelTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                sectionHeaderLabel.GestureRecognizers.Add(sectionLabelTap);
                sectionHeaderGrid.Children.Add(sectionHeaderLabel);

                var sectionNAButton = new ImageButton
                {
                    Style = GetTemplateResource<Style>("ButtonIconStyle")
                };
                // Header columns are Star, Auto, Auto: the title takes the remaining width and the
                // two icon buttons take only their own size at the right.
                Grid.SetColumn(sectionNAButton, 1);
                sectionNAButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("SectionNA", converter: GetTemplateResource<IValueConverter>("NAImageConverter")));
                sectionNAButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.ChangeSectionNACommand", source: MainListView));
                sectionNAButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                sectionHeaderGrid.Children.Add(sectionNAButton);

                var editSectionButton = new ImageButton
                {
                    Source = ImageSource.FromFile("edit.png"),
                    Style = GetTemplateResource<Style>("ButtonIconStyle")
                };
                Grid.SetColumn(editSectionButton, 2);
                editSectionButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.EditSectionCommand", source: MainListView));
                editSectionButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                sectionHeaderGrid.Children.Add(editSectionButton);

                var questionLabel = new Label
                {
                    Style = GetTemplateResource<Style>("LabelWithThemeStyle")
                };
                questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));

                var valueLabel = new Label
                {
                    Style = GetTemplateResource<Style>("LabelWithThemeStyle"),
                    Margin = new Thickness(30, 0, 0, 0)
                };
                valueLabel.SetBinding(Label.TextProperty, new Binding("FloatValue"));

                var unitLabel = new Label
                {
                    Style = GetTemplateResource<Style>("LabelWithThemeStyle")
                };
                unitLabel.SetBinding(Label.TextProperty, new Binding("UnitOfMeasure"));

                var answerStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { questionLabel, valueLabel, unitLabel }
                };
                // answerGrid has columns of 30, 8 and Star, so putting the stack in column 2
                // indents it by 30 + 8 = 38 units, and it takes all remaining width.
                Grid.SetColumn(answerStack, 2);

                var answerGrid = new Grid
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(30) },
                        new ColumnDefinition { Width = new GridLength(8) },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                Grid.SetColumn(answerGrid, 0);
                answerGrid.Children.Add(answerStack);

                var itemFrame = new Frame
                {
                    Style = GetTemplateResource<Style>("ItemFrameStyle"),
                    Content = new StackLayout
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),
                        BackgroundColor = Color.White,
                        Children = { answerGrid }
                    }
                };
                // The frame's padding is FrameBorderWidth and its background is FrameBorderColor;
                // around the white inner stack this shows as a border of that width and color.
                itemFrame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
                itemFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));
                // The framed body hides when ShowSection is false, while the header follows
                // DisplaySectionHeader separately, so a cell can show the header alone, the body
                // alone, both or neither.
                itemFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSection"));

                var cellGrid = new Grid
                {
                    Style = GetTemplateResource<Style>("CellGridStyle"),
                    BackgroundColor = Color.White
                };
                cellGrid.Children.Add(new StackLayout
                {
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0),
                    Children = { sectionHeaderGrid, itemFrame }
                });

                // The ViewCell wraps a white grid styled by CellGridStyle that stacks the header
                // above the framed body.
                return new ViewCell { View = cellGrid };
            });
        }

        // Moved from questionnaire/Pages/QuestionInteractivePage.HelpersUsing.cs.
        private object GetTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds a binding to a command on the list's BindingContext; for example,
        /// "ChangeNACommand" becomes the path "BindingContext.ChangeNACommand" with MainListView as
        /// source. MainListView is read at the time of the call, which is cell creation inside the
        /// templates.
        /// </summary>
        private Binding ListViewCommandBinding(string commandName)
        {
            return new Binding("BindingContext." + commandName, source: MainListView);
        }

        /// <summary>
        /// Builds the full question cell: the same section header as the float template, a question
        /// grid with the answer, comment and default-answer confirmation, and a strip of action
        /// icons at the right.
        /// </summary>
        private DataTemplate CreateQuestionItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Section header
                var headerGrid = new Grid
                {
                    Style = (Style)GetTemplateResource("QuestionHeaderStyle"),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                // Header visibility follows DisplaySectionHeader and its background follows
                // SectionNA, the same as in the float template.
                headerGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
                headerGrid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("SectionNA", converter: (IValueConverter)GetTemplateResource("SectionNABGColorConverter")));

                var sectionLabel = new Label
                {
                    Style = (Style)GetTemplateResource("HeaderLabelStyle"),
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0, 3, 0, 0)
                };
                Grid.SetColumn(sectionLabel, 0);
                sectionLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
                var sectionTap = new TapGestureRecognizer();
                sectionTap.SetBinding(TapGestureRecognizer.CommandProperty, ListViewCommandBinding("SectionLabelCommand"));
                sectionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                sectionLabel.GestureRecognizers.Add(sectionTap);
                headerGrid.Children.Add(sectionLabel);

                var sectionNAButton = new ImageButton
                {
                    Style = (Style)GetTemplateResource("ButtonIconStyle")
                };
                Grid.SetColumn(sectionNAButton, 1);
                sectionNAButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("SectionNA", converter: (IValueConverter)GetTemplateResource("NAImageConverter")));
                sectionNAButton.SetBinding(ImageButton.CommandProperty, ListViewCommandBinding("ChangeSectionNACommand"));
                sectionNAButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                headerGrid.Children.Add(sectionNAButton);

                var editSectionButton = new ImageButton
                {
                    Source = "edit.png",
                    Style = (Style)GetTemplateResource("ButtonIconStyle")
                };
                Grid.SetColumn(editSectionButton, 2);
                editSectionButton.SetBinding(ImageButton.CommandProperty, ListViewCommandBinding("EditSectionCommand"));
                editSectionButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                headerGrid.Children.Add(editSectionButton);

                // Question body
                var questionGrid = new Grid
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(8) },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                // questionGrid has four Auto rows (question, answer, comment, confirmation) and
                // columns Auto, 8, Star: the N/A icon, a fixed 8-wide bar, then text.
                Grid.SetColumn(questionGrid, 0);

                var naButton = new ImageButton
                {
                    Style = (Style)GetTemplateResource("ButtonIcon28Style"),
                    VerticalOptions = LayoutOptions.Start
                };
                // The per-question N/A icon sits top-left and is driven by NotApplicable, unlike
                // the header's icon, which follows SectionNA.
                Grid.SetRow(naButton, 0);
                Grid.SetColumn(naButton, 0);
                naButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("NotApplicable", converter: (IValueConverter)GetTemplateResource("NAImageConverter")));
                naButton.SetBinding(ImageButton.CommandProperty, ListViewCommandBinding("ChangeNACommand"));
                naButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                questionGrid.Children.Add(naButton);

                var questionBar = new StackLayout();
                Grid.SetRow(questionBar, 0);
                Grid.SetColumn(questionBar, 1);
                // This 8-wide column shows the item's QuestionBarBackground as a colored bar
                // beside the question text.
                questionBar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("QuestionBarBackground"));
                questionGrid.Children.Add(questionBar);

                var questionLabel = new Label
                {
                    Style = (Style)GetTemplateResource("LabelWithThemeStyle")
                };
                Grid.SetRow(questionLabel, 0);
                Grid.SetColumn(questionLabel, 2);
                questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));
                var questionTap = new TapGestureRecognizer();
                // A tap both raises TapGestureRecognizer_Tapped on the page and runs
                // QuestionLabelCommand with the item, so page-side and view-model-side handling
                // happen on the same tap.
                questionTap.Tapped += TapGestureRecognizer_Tapped;
                questionTap.SetBinding(TapGestureRecognizer.CommandProperty, ListViewCommandBinding("QuestionLabelCommand"));
                questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                questionLabel.GestureRecognizers.Add(questionTap);
                questionGrid.Children.Add(questionLabel);

                var answerLabel = new Label
                {
                    Style = (Style)GetTemplateResource("LabelWithThemeStyle")
                };
                Grid.SetRow(answerLabel, 1);
                Grid.SetColumn(answerLabel, 2);
                // The answer row shows EditorTextReadOnly only while ShowOptionAnswer is true, and
                // the comment row below shows CommentText only while ShowComment is true; hidden
                // Auto rows take no height.
                answerLabel.SetBinding(Label.TextProperty, new Binding("EditorTextReadOnly"));
                answerLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowOptionAnswer"));
                questionGrid.Children.Add(answerLabel);

                var commentLabel = new Label
                {
                    Style = (Style)GetTemplateResource("LabelWithThemeStyle")
                };
                Grid.SetRow(commentLabel, 2);
                Grid.SetColumn(commentLabel, 2);
                commentLabel.SetBinding(Label.TextProperty, new Binding("CommentText"));
                commentLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowComment"));
                questionGrid.Children.Add(commentLabel);

                var confirmLayout = new StackLayout();
                Grid.SetRow(confirmLayout, 3);
                Grid.SetColumn(confirmLayout, 0);
                // The confirmation spans all three columns, so the button group starts under the
                // N/A icon and uses the full width.
                Grid.SetColumnSpan(confirmLayout, 3);
                confirmLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ConfirmDefAnswer"));

                var confirmGroup = new BindableButtonGroup
                {
                    MinimumWidth = 140,
                    VerticalOptions = LayoutOptions.Start
                };
                confirmGroup.SetBinding(BindableButtonGroup.RadioOrientationProperty, new Binding("RadioOrientation"));
                // UnansweredItemsDelimited is passed the string "0". The unanswered-selected and
                // selected backgrounds use the given RGB values, unselected buttons are silver,
                // and labels stay black in both states.
                confirmGroup.SetValue(BindableButtonGroup.UnansweredItemsDelimitedProperty, "0");
                confirmGroup.SetValue(BindableButtonGroup.UnansweredSelectedBackgroundColorProperty, Color.FromRgb(255, 223, 117));
                confirmGroup.SetValue(BindableButtonGroup.SelectedBackgroundColorProperty, Color.FromRgb(184, 224, 180));
                confirmGroup.SetValue(BindableButtonGroup.UnselectedBackgroundColorProperty, Color.Silver);
                confirmGroup.SetValue(BindableButtonGroup.SelectedLabelColorProperty, Color.Black);
                confirmGroup.SetValue(BindableButtonGroup.UnselectedLabelColorProperty, Color.Black);
                // TwoWay, so choosing a button writes its index back to ConfirmAnswerSelIndex, and
                // setting that index on the item selects the button; the choices come from
                // ConfirmChoices.
                confirmGroup.SetBinding(BindableButtonGroup.SelectedIndexProperty, new Binding("ConfirmAnswerSelIndex", BindingMode.TwoWay));
                confirmGroup.SetBinding(BindableButtonGroup.ItemsSourceProperty, new Binding("ConfirmChoices"));
                confirmLayout.Children.Add(confirmGroup);
                questionGrid.Children.Add(confirmLayout);

                // Action icons
                var iconGrid = new Grid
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
                        new RowDefinition { Height = new GridLength(26) }
                    }
                };
                // Icon columns 0 to 4 hold required, failed, notes, camera and quick photo, each
                // sized to its content in a single row 26 units high.
                Grid.SetColumn(iconGrid, 1);

                var requiredButton = new ImageButton
                {
                    Style = (Style)GetTemplateResource("ButtonIconStyle")
                };
                Grid.SetColumn(requiredButton, 0);
                requiredButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("Incomplete", converter: (IValueConverter)GetTemplateResource("RequiredControlIconConverter")));
                // The required icon shows only for Mandatory items; its image follows Incomplete
                // through RequiredControlIconConverter, and it has no command.
                requiredButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mandatory"));
                iconGrid.Children.Add(requiredButton);

                var failedButton = new ImageButton
                {
                    Style = (Style)GetTemplateResource("ButtonIconStyle")
                };
                Grid.SetColumn(failedButton, 1);
                // The failed, notes and camera icons take their images from the item's
                // FailedImageFile, NoteImageFile and CameraImageFile, so the item decides how each
                // icon looks, and each opens its own command with the item.
                failedButton.SetBinding(ImageButton.SourceProperty, new Binding("FailedImageFile"));
                failedButton.SetBinding(ImageButton.CommandProperty, ListViewCommandBinding("GotoFailedReasonCommand"));
                failedButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(failedButton);

                var notesButton = new ImageButton
                {
                    Style = (Style)GetTemplateResource("ButtonIconStyle")
                };
                Grid.SetColumn(notesButton, 2);
                notesButton.SetBinding(ImageButton.SourceProperty, new Binding("NoteImageFile"));
                notesButton.SetBinding(ImageButton.CommandProperty, ListViewCommandBinding("GotoNotesCommand"));
                notesButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(notesButton);

                var cameraButton = new ImageButton
                {
                    Style = (Style)GetTemplateResource("ButtonIconStyle")
                };
                Grid.SetColumn(cameraButton, 3);
                cameraButton.SetBinding(ImageButton.SourceProperty, new Binding("CameraImageFile"));
                cameraButton.SetBinding(ImageButton.CommandProperty, ListViewCommandBinding("GotoImageCommand"));
                cameraButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(cameraButton);

                // The quick-photo icon uses the fixed image cameraflash.png and runs
                // QuickPhotoCommand with the row's item.
                var quickPhotoButton = new ImageButton
                {
                    Source = "cameraflash.png",
                    Style = (Style)GetTemplateResource("ButtonIconStyle")
                };
                Grid.SetColumn(quickPhotoButton, 4);
                quickPhotoButton.SetBinding(ImageButton.CommandProperty, ListViewCommandBinding("QuickPhotoCommand"));
                quickPhotoButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(quickPhotoButton);

                var bodyGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                // Neither child sets a row, so both sit in row 0: the question grid in the Star
                // column 0 and the icons in the Auto column 1 at the right, with the second row
                // left empty.
                bodyGrid.Children.Add(questionGrid);
                bodyGrid.Children.Add(iconGrid);

                var bodyLayout = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.White
                };
                bodyLayout.Children.Add(bodyGrid);

                var itemFrame = new Frame
                {
                    Style = (Style)GetTemplateResource("ItemFrameStyle"),
                    Content = bodyLayout
                };
                // Same border arrangement as the float cell: the padding is FrameBorderWidth and
                // the frame's background around the white body layout is FrameBorderColor;
                // ShowSection hides the body.
                itemFrame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
                itemFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));
                itemFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSection"));

                var itemLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0)
                };
                itemLayout.Children.Add(headerGrid);
                itemLayout.Children.Add(itemFrame);

                var cellGrid = new Grid
                {
                    Style = (Style)GetTemplateResource("CellGridStyle"),
                    BackgroundColor = Color.White
                };
                cellGrid.Children.Add(itemLayout);

                // The header grid and the framed body are stacked inside a white cell grid styled
                // by CellGridStyle.
                return new ViewCell { View = cellGrid };
            });
        }
    }
}
