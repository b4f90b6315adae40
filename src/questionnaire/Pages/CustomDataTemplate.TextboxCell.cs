/*
 * Builds, in code, the list cell for a free-text question: a white grid inside a Frame holding a
 * section header, a question row with status and action icon buttons, and an answer entry that can
 * be hidden. Styles and the converter are fetched by key through FindResource, which searches
 * parentValues before the application's resources. The named MainListView is located through
 * FindReference and used as the explicit binding source for commands and enablement, because each
 * cell's own binding context is its row item. Every command binding passes that row item (".") as
 * its parameter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

using Questionnaire.Core.Behaviors;

namespace Questionnaire.Core.Pages
{
    public partial class CustomDataTemplate : ResourceDictionary
    {
        private sealed partial class TextboxControlTemplateLoader
        {
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                // Gives each generated cell its own name scope, so names registered while building
                // one cell stay separate from other cells and the page.
                NameScope.SetNameScope(cell, new NameScope());

                // Resolved once per cell and reused as the Source of every command binding below;
                // it is null when no parent scope knows the name.
                var mainListView = FindReference("MainListView");

                var frame = new Frame
                {
                    Style = (Style)FindResource("ItemFrameStyle")
                };
                // The frame's padding exposes its own background around the white cellGrid, so
                // FrameBorderWidth acts as the border thickness and FrameBorderColor as its
                // colour.
                frame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
                frame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");

                var cellGrid = new Grid
                {
                    Style = (Style)FindResource("CellGridStyle"),
                    BackgroundColor = Color.White
                };

                var cellStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Fill
                };

                // Section header
                var sectionHeader = new StackLayout
                {
                    Style = (Style)FindResource("QuestionHeaderStyle")
                };
                // The header and its label stay in the layout for every row; only their visibility
                // follows DisplaySectionHeader.
                sectionHeader.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");

                var headerLabel = new Label
                {
                    Style = (Style)FindResource("HeaderLabelStyle")
                };
                headerLabel.SetBinding(Label.TextProperty, "SectionHeader");
                sectionHeader.Children.Add(headerLabel);
                cellStack.Children.Add(sectionHeader);

                // Question row
                var questionGrid = new Grid
                {
                    Style = (Style)FindResource("NoPaddingCellGridStyle")
                };
                // The star column lets the question text take all width the auto-sized icon grid
                // in column 1 leaves over.
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var questionLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetColumn(questionLabel, 0);
                questionLabel.SetBinding(Label.TextProperty, "Question");

                var questionTap = new TapGestureRecognizer();
                // Binding against the list view with path Parent.BindingContext reaches the
                // context of the list view's parent rather than the row item; the "." parameter
                // then hands the tapped row item to that command.
                questionTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("Parent.BindingContext.QuestionLabelCommand", source: mainListView));
                questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                questionLabel.GestureRecognizers.Add(questionTap);
                questionGrid.Children.Add(questionLabel);

                // Status and action icons
                var iconGrid = new Grid
                {
                    Style = (Style)FindResource("NoPaddingCellGridStyle")
                };
                Grid.SetColumn(iconGrid, 1);
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // A single row with a fixed height of 26 keeps all five icon buttons on one line
                // at the same height.
                iconGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });

                var requiredButton = new Button();
                Grid.SetColumn(requiredButton, 0);
                // The icon is derived from Incomplete through the converter, and the button is
                // shown only for rows whose Mandatory is true; it has no command.
                requiredButton.SetBinding(Button.ImageProperty,
                    new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
                requiredButton.Style = (Style)FindResource("ButtonImageStyle");
                requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");
                iconGrid.Children.Add(requiredButton);

                // Uses a fixed image, unlike the other buttons, and only its visibility is bound.
                var notApplicableButton = new Button
                {
                    Image = "NA.png"
                };
                Grid.SetColumn(notApplicableButton, 1);
                notApplicableButton.SetBinding(VisualElement.IsVisibleProperty, "NotApplicable");
                notApplicableButton.Style = (Style)FindResource("ButtonImageStyle");
                iconGrid.Children.Add(notApplicableButton);

                var failedButton = new Button();
                Grid.SetColumn(failedButton, 2);
                failedButton.SetBinding(Button.ImageProperty, "FailedImageFile");
                failedButton.Style = (Style)FindResource("ButtonImageStyle");
                // Failed, notes and camera buttons share one pattern: the image file name comes
                // from the row item, the command from the parent's context via the list view, and
                // the parameter is the row item.
                failedButton.SetBinding(Button.CommandProperty,
                    new Binding("Parent.BindingContext.GotoFailedReasonCommand", source: mainListView));
                failedButton.SetBinding(Button.CommandParameterProperty, ".");
                iconGrid.Children.Add(failedButton);

                var notesButton = new Button();
                Grid.SetColumn(notesButton, 3);
                notesButton.SetBinding(Button.ImageProperty, "NoteImageFile");
                notesButton.Style = (Style)FindResource("ButtonImageStyle");
                notesButton.SetBinding(Button.CommandProperty,
                    new Binding("Parent.BindingContext.GotoNotesCommand", source: mainListView));
                notesButton.SetBinding(Button.CommandParameterProperty, ".");
                iconGrid.Children.Add(notesButton);

                var cameraButton = new Button();
                Grid.SetColumn(cameraButton, 4);
                cameraButton.SetBinding(Button.ImageProperty, "CameraImageFile");
                cameraButton.Style = (Style)FindResource("ButtonImageStyle");
                cameraButton.SetBinding(Button.CommandProperty,
                    new Binding("Parent.BindingContext.GotoImageCommand", source: mainListView));
                cameraButton.SetBinding(Button.CommandParameterProperty, ".");
                iconGrid.Children.Add(cameraButton);

                questionGrid.Children.Add(iconGrid);
                cellStack.Children.Add(questionGrid);

                // Answer entry
                var answerStack = new StackLayout();
                // The whole answer area, entry and unit label, appears only while the row's
                // IsExpanded is true.
                answerStack.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");

                var answerGrid = new Grid
                {
                    Style = (Style)FindResource("NoPaddingCellGridStyle")
                };
                answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

                var valueEntry = new Entry
                {
                    MaxLength = 1000
                };
                Grid.SetColumn(valueEntry, 0);
                // TwoWay so text typed by the user is written back into the row item's TextValue.
                valueEntry.SetBinding(Entry.TextProperty, "TextValue", BindingMode.TwoWay);
                valueEntry.SetBinding(VisualElement.WidthRequestProperty, "ControlWidth");
                // Unlike the command bindings, this path uses the list view's own BindingContext,
                // not its parent's, so one IsControlEnabled value switches every row's entry.
                valueEntry.SetBinding(VisualElement.IsEnabledProperty,
                    new Binding("BindingContext.IsControlEnabled", source: mainListView));

                // Forwards the entry's Unfocused event to EntryUnfocusedCommand on the list view's
                // BindingContext, with the row item bound as the command parameter.
                var unfocusedBehavior = new EventToCommandBehavior();
                unfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
                unfocusedBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
                unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty,
                    new Binding("BindingContext.EntryUnfocusedCommand", source: mainListView));
                unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");
                valueEntry.Behaviors.Add(unfocusedBehavior);
                answerGrid.Children.Add(valueEntry);

                var unitLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(10, 10, 0, 0)
                };
                Grid.SetColumn(unitLabel, 1);
                // The unit text sits in the star column right of the entry, whose width comes from
                // ControlWidth.
                unitLabel.SetBinding(Label.TextProperty, "UnitOfMeasure");
                answerGrid.Children.Add(unitLabel);

                answerStack.Children.Add(answerGrid);
                cellStack.Children.Add(answerStack);

                cellGrid.Children.Add(cellStack);
                frame.Content = cellGrid;
                cell.View = frame;
                return cell;
            }

            /// <summary>
            /// Returns the first value found for the key, walking parentValues in order, then
            /// Application.Current.Resources, else null. A null result makes the (Style) and
            /// (IValueConverter) casts yield null, leaving default styling; a found value of
            /// another type makes the cast throw.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        ResourceDictionary resources = null;
                        // Reads Resources only when the provider reports that it already exists,
                        // so the lookup does not create an empty dictionary; a parent that is
                        // neither provider nor dictionary is skipped.
                        if (parent is IResourcesProvider provider && provider.IsResourcesCreated)
                        {
                            resources = provider.Resources;
                        }
                        else if (parent is ResourceDictionary dictionary)
                        {
                            resources = dictionary;
                        }

                        if (resources != null && resources.TryGetValue(key, out var value))
                        {
                            return value;
                        }
                    }
                }

                // Application.Current is checked because no application may exist, as in a
                // design-time or test context.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                {
                    return appValue;
                }

                return null;
            }

            /// <summary>
            /// Searches the name scope of each BindableObject in parentValues in order and returns
            /// the first element registered under the name. Parents without a scope, and all
            /// parents when parentValues is null, yield nothing, giving null.
            /// </summary>
            private object FindReference(string name)
            {
                if (parentValues == null)
                {
                    return null;
                }

                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        var element = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (element != null)
                        {
                            return element;
                        }
                    }
                }

                return null;
            }
        }
    }
}
