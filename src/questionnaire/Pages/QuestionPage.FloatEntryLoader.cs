/*
 * Builds, in code, the list-cell layout for a question answered with a decimal number. The cell
 * holds a section header, a framed question row and an editable numeric entry with its unit. The
 * question row has a not-applicable toggle, the question text, a read-only value and unit, a
 * default-answer confirmation group and a strip of action icons. Visual properties bind to the row
 * item, while commands and the enabled flag bind through the BindingContext of the element named
 * "MainListView", so taps reach the page's view model with the row item as parameter. Styles and
 * converters come from FindResource, which searches parentValues and then the application
 * resources, and FindReference finds named elements through each parent's name scope; both throw
 * when nothing matches.
 */
using System.Collections.Generic;
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.CustomControls;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionPage : BasePage<Questionnaire.Core.ViewModels.QuestionViewModel>
    {
        private sealed partial class FloatEntryTemplateLoader
        {
            /// <summary>
            /// Each call creates a fresh ViewCell and a full tree of views, so rows never share
            /// view instances. Every FindStyle, FindConverter and FindReference call here can
            /// throw, and all of them run while the tree is built, so a missing key aborts the
            /// whole call instead of returning a half-built cell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Resolved once, before any view is made, and reused as the binding source for
                // every command below. Bindings with source: mainListView and a "BindingContext.X"
                // path read the list view's context, not the row item that the cell's own views
                // inherit as their context.
                var mainListView = FindReference("MainListView");

                var cell = new ViewCell();

                var cellGrid = new Grid
                {
                    Style = FindStyle("CellGridStyle"),
                    BackgroundColor = Color.White
                };

                var cellLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0)
                };

                // Section header
                var sectionHeader = new Grid { Style = FindStyle("QuestionHeaderStyle") };
                // The header is part of every cell and is shown or hidden per item by
                // DisplaySectionHeader, instead of being a separate group-header row.
                sectionHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
                sectionHeader.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("SectionNA", converter: FindConverter("SectionNABGColorConverter")));
                sectionHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                sectionHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                sectionHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var sectionHeaderLabel = new Label
                {
                    Style = FindStyle("HeaderLabelStyle"),
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0, 3, 0, 0)
                };
                Grid.SetColumn(sectionHeaderLabel, 0);
                sectionHeaderLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
                sectionHeader.Children.Add(sectionHeaderLabel);
                cellLayout.Children.Add(sectionHeader);

                // Question frame
                var itemFrame = new Frame { Style = FindStyle("ItemFrameStyle") };
                // The frame's background is FrameBorderColor and the inner content is white, so
                // binding Padding to FrameBorderWidth makes the padding appear as a coloured
                // border of that thickness around the question.
                itemFrame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
                itemFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));
                // ShowSection hides only the question frame; the section header above has its own
                // IsVisible binding and can stay visible while the frame is hidden.
                itemFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSection"));

                var frameContent = new StackLayout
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
                // Column 0 (star) takes the question body and column 1 (auto) the icon strip, so
                // the icons keep their natural width and the text gets whatever width is left.
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var questionBody = new Grid
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                Grid.SetColumn(questionBody, 0);
                questionBody.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                questionBody.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                questionBody.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                questionBody.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // Body columns: auto for the not-applicable button, a fixed 8 units for the
                // coloured question bar, star for the text. Rows: question, read-only answer,
                // confirmation.
                questionBody.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
                questionBody.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Not applicable toggle
                var notApplicableButton = new ImageButton
                {
                    Style = FindStyle("ButtonIcon28Style"),
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(notApplicableButton, 0);
                Grid.SetColumn(notApplicableButton, 0);
                notApplicableButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("NotApplicable", converter: FindConverter("NAImageConverter")));
                // The command comes from the view model through the list view, and the "."
                // parameter passes the row item itself, so the handler knows which question to
                // toggle. The same command-plus-"." pattern is used by every tappable element in
                // this cell.
                notApplicableButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.ChangeNACommand", source: mainListView));
                notApplicableButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                questionBody.Children.Add(notApplicableButton);

                // This empty StackLayout shows no content; it only paints the 8-unit column with
                // QuestionBarBackground, giving a coloured bar beside the question text.
                var questionBar = new StackLayout();
                Grid.SetRow(questionBar, 0);
                Grid.SetColumn(questionBar, 1);
                questionBar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("QuestionBarBackground"));
                questionBody.Children.Add(questionBar);

                var questionLabel = new Label { Style = FindStyle("LabelWithThemeStyle") };
                Grid.SetRow(questionLabel, 0);
                Grid.SetColumn(questionLabel, 2);
                questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));
                // A Label has no Command property, so a tap gesture recognizer carries
                // QuestionLabelCommand and the row item instead.
                var questionTap = new TapGestureRecognizer();
                questionTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.QuestionLabelCommand", source: mainListView));
                questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                questionLabel.GestureRecognizers.Add(questionTap);
                questionBody.Children.Add(questionLabel);

                // Read-only float answer
                var floatAnswerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Row 1, column 2 puts the read-only value directly under the question text,
                // aligned with it rather than with the not-applicable button.
                Grid.SetRow(floatAnswerLayout, 1);
                Grid.SetColumn(floatAnswerLayout, 2);
                floatAnswerLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFloatAnswer"));

                var floatValueLabel = new Label { Style = FindStyle("LabelWithThemeStyle") };
                floatValueLabel.SetBinding(Label.TextProperty, new Binding("FloatValueReadOnly"));
                floatValueLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFloatAnswer"));
                floatAnswerLayout.Children.Add(floatValueLabel);

                var floatUnitLabel = new Label { Style = FindStyle("LabelWithThemeStyle") };
                floatUnitLabel.SetBinding(Label.TextProperty, new Binding("UnitOfMeasure"));
                floatUnitLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFloatAnswer"));
                floatAnswerLayout.Children.Add(floatUnitLabel);
                questionBody.Children.Add(floatAnswerLayout);

                // Default answer confirmation
                var confirmLayout = new StackLayout();
                // Row 2 spanning all three body columns lets the confirmation buttons start under
                // the not-applicable button and use the full body width.
                Grid.SetRow(confirmLayout, 2);
                Grid.SetColumn(confirmLayout, 0);
                Grid.SetColumnSpan(confirmLayout, 3);
                confirmLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ConfirmDefAnswer"));

                // SelectedIndex is two-way, so pressing a button writes ConfirmAnswerSelIndex back
                // to the row item; the buttons themselves come from ConfirmChoices. The colours
                // and label colours are fixed local values here and do not follow any style.
                var confirmButtons = new BindableButtonGroup();
                confirmButtons.SetBinding(BindableButtonGroup.RadioOrientationProperty, new Binding("RadioOrientation"));
                confirmButtons.MinimumWidth = 140;
                confirmButtons.SetValue(BindableButtonGroup.UnansweredItemsDelimitedProperty, "0");
                confirmButtons.SetValue(BindableButtonGroup.UnansweredSelectedBackgroundColorProperty, Color.FromRgb(255, 223, 117));
                confirmButtons.SetValue(BindableButtonGroup.SelectedBackgroundColorProperty, Color.FromRgb(184, 224, 180));
                confirmButtons.SetValue(BindableButtonGroup.UnselectedBackgroundColorProperty, Color.Silver);
                confirmButtons.SetValue(BindableButtonGroup.SelectedLabelColorProperty, Color.Black);
                confirmButtons.SetValue(BindableButtonGroup.UnselectedLabelColorProperty, Color.Black);
                confirmButtons.SetBinding(BindableButtonGroup.SelectedIndexProperty,
                    new Binding("ConfirmAnswerSelIndex", BindingMode.TwoWay));
                confirmButtons.VerticalOptions = LayoutOptions.Start;
                confirmButtons.SetBinding(BindableButtonGroup.ItemsSourceProperty, new Binding("ConfirmChoices"));
                confirmLayout.Children.Add(confirmButtons);
                questionBody.Children.Add(confirmLayout);

                questionGrid.Children.Add(questionBody);

                // Action icons
                var iconGrid = new Grid
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                Grid.SetColumn(iconGrid, 1);
                // Five auto-width columns, one for each icon placed at columns 0 to 4. The single
                // row is a fixed 26 units high, so the strip's height does not depend on the size
                // of the images.
                for (int i = 0; i < 5; i++)
                {
                    iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                }
                iconGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });

                var requiredIcon = new ImageButton { Style = FindStyle("ButtonIconStyle") };
                Grid.SetColumn(requiredIcon, 0);
                // The required icon shows only for Mandatory items, and its image is picked from
                // Incomplete by the converter, so it changes as the answer is filled in.
                requiredIcon.SetBinding(ImageButton.SourceProperty,
                    new Binding("Incomplete", converter: FindConverter("RequiredControlIconConverter")));
                requiredIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mandatory"));
                iconGrid.Children.Add(requiredIcon);

                var failedReasonButton = new ImageButton { Style = FindStyle("ButtonIconStyle") };
                Grid.SetColumn(failedReasonButton, 1);
                // The failed-reason, notes and image buttons each take their picture from a file
                // name on the row item and their command from the view model. Each one gets its
                // own ImageButton column.
                failedReasonButton.SetBinding(ImageButton.SourceProperty, new Binding("FailedImageFile"));
                failedReasonButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.GotoFailedReasonCommand", source: mainListView));
                failedReasonButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(failedReasonButton);

                var notesButton = new ImageButton { Style = FindStyle("ButtonIconStyle") };
                Grid.SetColumn(notesButton, 2);
                notesButton.SetBinding(ImageButton.SourceProperty, new Binding("NoteImageFile"));
                notesButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.GotoNotesCommand", source: mainListView));
                notesButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(notesButton);

                var imageButton = new ImageButton { Style = FindStyle("ButtonIconStyle") };
                Grid.SetColumn(imageButton, 3);
                imageButton.SetBinding(ImageButton.SourceProperty, new Binding("CameraImageFile"));
                imageButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.GotoImageCommand", source: mainListView));
                imageButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(imageButton);

                // The quick-photo icon has a fixed image and no IsVisible binding of its own, so
                // it is not hidden per item the way the required icon is.
                var quickPhotoButton = new ImageButton
                {
                    Source = "cameraflash.png",
                    Style = FindStyle("ButtonIconStyle")
                };
                Grid.SetColumn(quickPhotoButton, 4);
                quickPhotoButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.QuickPhotoCommand", source: mainListView));
                quickPhotoButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(quickPhotoButton);

                questionGrid.Children.Add(iconGrid);
                frameContent.Children.Add(questionGrid);

                // Float answer entry
                var answerSection = new StackLayout();
                // ShowAnswerSection controls the editable entry independently of ShowFloatAnswer,
                // which controls the read-only value above. Both can therefore be shown or hidden
                // separately for the same item.
                answerSection.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowAnswerSection"));

                var answerGrid = new Grid { Style = FindStyle("NoPaddingCellGridStyle") };
                answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Answer columns: auto for the entry, whose width comes from ControlWidth, star
                // for the unit label, and a fixed 40 units on the right.
                answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

                var floatEntry = new CustomEntry
                {
                    Style = FindStyle("EntryWithThemeStyle"),
                    Keyboard = Keyboard.Numeric,
                    MaxLength = 20
                };
                Grid.SetColumn(floatEntry, 0);
                // Keyboard.Numeric and MaxLength 20 only shape what can be typed. Turning the text
                // into FloatValue, and FloatValue back into text, is left to FloatConverter in
                // both directions of the two-way binding.
                floatEntry.SetBinding(Entry.TextProperty,
                    new Binding("FloatValue", BindingMode.TwoWay, FindConverter("FloatConverter")));
                floatEntry.SetBinding(VisualElement.WidthRequestProperty, new Binding("ControlWidth"));
                // IsEnabled comes from the view model, not from the row item, so a single
                // IsControlEnabled flag enables or locks the entry in every row at once.
                floatEntry.SetBinding(VisualElement.IsEnabledProperty,
                    new Binding("BindingContext.IsControlEnabled", source: mainListView));

                // Relays the entry's Unfocused event to the view model's EntryUnfocusedCommand,
                // with the row item bound as CommandParameter, so the view model hears when
                // editing of this particular row ends.
                var unfocusedBehavior = new EventToCommandBehavior();
                unfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
                unfocusedBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
                unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty,
                    new Binding("BindingContext.EntryUnfocusedCommand", source: mainListView));
                unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                floatEntry.Behaviors.Add(unfocusedBehavior);
                answerGrid.Children.Add(floatEntry);

                var unitLabel = new Label
                {
                    Style = FindStyle("LabelWithThemeStyle"),
                    Margin = new Thickness(10, 10, 0, 0)
                };
                Grid.SetColumn(unitLabel, 1);
                unitLabel.SetBinding(Label.TextProperty, new Binding("UnitOfMeasure"));
                answerGrid.Children.Add(unitLabel);

                answerSection.Children.Add(answerGrid);
                frameContent.Children.Add(answerSection);

                // The tree is assembled from the inside out, and cell.View is set last, so the
                // returned cell already holds the complete layout.
                itemFrame.Content = frameContent;
                cellLayout.Children.Add(itemFrame);
                cellGrid.Children.Add(cellLayout);
                cell.View = cellGrid;
                return cell;
            }

            private Style FindStyle(string key)
            {
                // A direct cast: a key that exists but holds something other than a Style throws
                // InvalidCastException instead of KeyNotFoundException.
                return (Style)FindResource(key);
            }

            private IValueConverter FindConverter(string key)
            {
                return (IValueConverter)FindResource(key);
            }

            /// <summary>
            /// The first match wins. Entries of parentValues are checked in enumeration order, and
            /// the application resources only after all of them, so a key found earlier hides the
            /// same key found later. For example, if "CellGridStyle" is in a parent element's
            /// Resources and also in Application.Current.Resources, the parent's style is returned.
            /// </summary>
            private object FindResource(string key)
            {
                object value;
                foreach (var parent in parentValues)
                {
                    // A VisualElement whose Resources is null is skipped instead of failing.
                    // Parents that are neither a VisualElement nor a ResourceDictionary are
                    // ignored.
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out value))
                    {
                        return value;
                    }
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out value))
                    {
                        return value;
                    }
                }
                // This fallback runs only after every parent has missed; if there is no current
                // application or it has no Resources, the method falls through to the throw.
                if (Application.Current != null && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out value))
                {
                    return value;
                }
                // The key is added to the message so the failing lookup can be identified.
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }

            /// <summary>
            /// Checks each BindableObject in parentValues for a name scope. Parents with no scope,
            /// or whose scope lacks the name, are skipped by the null checks, and the first
            /// non-null match is returned. When no parent has it, the method throws, which
            /// LoadDataTemplate hits on its first line.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        var scope = Xamarin.Forms.Internals.NameScope.GetNameScope(bindable);
                        var found = scope?.FindByName(name);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
                throw new KeyNotFoundException("Can not find the object referenced by " + name);
            }
        }
    }
}
