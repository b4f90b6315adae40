/*
 * Builds, in code, the row view for a questionnaire question answered by free text: a bordered
 * card with an optional section header, the question text, a strip of status and action icons, and
 * a text entry that appears only when the row is expanded. LoadDataTemplate creates the whole view
 * tree and binds each control to the row's item. It uses two lookup helpers that search the same
 * parentValues sequence in order. FindResource resolves styles and converters, falling back to
 * application resources. FindByName locates the named list view, whose binding context supplies
 * the commands and the enabled state shared by every row.
 */
using System;
using Questionnaire.Core.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Questionnaire.Core.Pages
{
    public partial class CustomDataTemplate : ResourceDictionary
    {
        private sealed partial class EditorControlTemplateLoader
        {
            /// <summary>
            /// Each call returns a new, unshared ViewCell, so every row gets its own controls. Any
            /// missing resource or name throws from the helpers below rather than leaving a control
            /// unstyled or unbound.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var frame = new Frame();
                frame.Style = (Style)FindResource("ItemFrameStyle");
                // The frame's padding and background come from the row item. The white cellGrid
                // placed inside covers the rest, so the padded margin shows as a border of
                // FrameBorderColor that is FrameBorderWidth thick.
                frame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
                frame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));

                var cellGrid = new Grid();
                // The cast throws InvalidCastException if the key resolves to something other than
                // a Style; the same holds for every Style and converter lookup below.
                cellGrid.Style = (Style)FindResource("CellGridStyle");
                cellGrid.BackgroundColor = Color.White;

                var contentStack = new StackLayout();
                contentStack.VerticalOptions = LayoutOptions.Fill;

                var headerStack = new StackLayout();
                // The header block is shown or hidden per row through DisplaySectionHeader, so
                // only rows that start a section show SectionHeader text.
                headerStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
                headerStack.Style = (Style)FindResource("QuestionHeaderStyle");

                var headerLabel = new Label();
                headerLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
                headerLabel.Style = (Style)FindResource("HeaderLabelStyle");
                headerStack.Children.Add(headerLabel);
                contentStack.Children.Add(headerStack);

                var questionGrid = new Grid();
                questionGrid.Style = (Style)FindResource("NoPaddingCellGridStyle");
                // The question text takes the Star column and fills whatever width remains after
                // the Auto column sized to the icon strip.
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var questionLabel = new Label();
                Grid.SetColumn(questionLabel, 0);
                questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));
                questionLabel.FontAttributes = FontAttributes.Bold;

                var questionTap = new TapGestureRecognizer();
                // The path is resolved against the MainListView element rather than the row, so
                // the command comes from the binding context of the list view's parent. The "."
                // parameter hands the row's own item to that command.
                questionTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("Parent.BindingContext.QuestionLabelCommand", source: FindByName("MainListView")));
                questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                questionLabel.GestureRecognizers.Add(questionTap);
                questionGrid.Children.Add(questionLabel);

                var iconGrid = new Grid();
                Grid.SetColumn(iconGrid, 1);
                iconGrid.Style = (Style)FindResource("NoPaddingCellGridStyle");
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // Five Auto columns, one per icon button by column index 0 to 4, in a single row
                // fixed at 26 units high.
                iconGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });

                var requiredButton = new Button();
                Grid.SetColumn(requiredButton, 0);
                // The icon is produced by RequiredControlIconConverter from Incomplete, so it can
                // change as the answer fills in, and it is visible only for Mandatory questions.
                requiredButton.SetBinding(Button.ImageProperty,
                    new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
                requiredButton.Style = (Style)FindResource("ButtonImageStyle");
                requiredButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mandatory"));
                iconGrid.Children.Add(requiredButton);

                var notApplicableButton = new Button();
                Grid.SetColumn(notApplicableButton, 1);
                // The image is a fixed file, so only the NotApplicable binding decides whether
                // this icon shows.
                notApplicableButton.SetValue(Button.ImageProperty, (FileImageSource)"NA.png");
                notApplicableButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotApplicable"));
                notApplicableButton.Style = (Style)FindResource("ButtonImageStyle");
                iconGrid.Children.Add(notApplicableButton);

                var failedButton = new Button();
                Grid.SetColumn(failedButton, 2);
                failedButton.SetBinding(Button.ImageProperty, new Binding("FailedImageFile"));
                failedButton.Style = (Style)FindResource("ButtonImageStyle");
                // The failed, notes and camera buttons follow one pattern: the image file name is
                // bound from the row, and the command is taken from the list view's parent context
                // with the row item as parameter.
                failedButton.SetBinding(Button.CommandProperty,
                    new Binding("Parent.BindingContext.GotoFailedReasonCommand", source: FindByName("MainListView")));
                failedButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(failedButton);

                var notesButton = new Button();
                Grid.SetColumn(notesButton, 3);
                notesButton.SetBinding(Button.ImageProperty, new Binding("NoteImageFile"));
                notesButton.Style = (Style)FindResource("ButtonImageStyle");
                notesButton.SetBinding(Button.CommandProperty,
                    new Binding("Parent.BindingContext.GotoNotesCommand", source: FindByName("MainListView")));
                notesButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(notesButton);

                var cameraButton = new Button();
                Grid.SetColumn(cameraButton, 4);
                cameraButton.SetBinding(Button.ImageProperty, new Binding("CameraImageFile"));
                cameraButton.Style = (Style)FindResource("ButtonImageStyle");
                cameraButton.SetBinding(Button.CommandProperty,
                    new Binding("Parent.BindingContext.GotoImageCommand", source: FindByName("MainListView")));
                cameraButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                iconGrid.Children.Add(cameraButton);

                questionGrid.Children.Add(iconGrid);
                contentStack.Children.Add(questionGrid);

                var editorStack = new StackLayout();
                // The entry area exists in every row but is visible only while IsExpanded is true
                // on the item.
                editorStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpanded"));

                var editorGrid = new Grid();
                editorGrid.Style = (Style)FindResource("NoPaddingCellGridStyle");
                editorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                editorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var answerEntry = new Entry();
                Grid.SetColumn(answerEntry, 0);
                // TwoWay so typed text is written back to EditorText on the item, not only
                // displayed from it.
                answerEntry.SetBinding(Entry.TextProperty, new Binding("EditorText", BindingMode.TwoWay));
                // Unlike the commands, this path starts at the list view's own BindingContext, so
                // a single IsControlEnabled value enables or disables the entry in every row at
                // once.
                answerEntry.SetBinding(VisualElement.IsEnabledProperty,
                    new Binding("BindingContext.IsControlEnabled", source: FindByName("MainListView")));
                // Caps the answer at 1000 characters as typed.
                answerEntry.MaxLength = 1000;

                var unfocusedBehavior = new EventToCommandBehavior();
                // Raises EntryUnfocusedCommand from the list view's context when the entry loses
                // focus, and passes the row item.
                unfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
                unfocusedBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
                unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty,
                    new Binding("BindingContext.EntryUnfocusedCommand", source: FindByName("MainListView")));
                unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                answerEntry.Behaviors.Add(unfocusedBehavior);

                editorGrid.Children.Add(answerEntry);
                editorStack.Children.Add(editorGrid);
                contentStack.Children.Add(editorStack);

                // Nesting order sets the final shape: frame, then white grid, then one vertical
                // stack holding header, question line and entry area in that order.
                cellGrid.Children.Add(contentStack);
                frame.Content = cellGrid;
                cell.View = frame;
                return cell;
            }

            private object FindResource(string key)
            {
                // Sources are searched in sequence order and the first hit wins, so an earlier
                // entry's key overrides the same key further along. Both resource dictionaries and
                // the Resources of visual elements are checked.
                foreach (var item in parentValues)
                {
                    if (item is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var value))
                        return value;
                    if (item is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out value))
                        return value;
                }
                // Application-wide resources are consulted only after every entry in parentValues
                // has missed.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                // An unknown key is an error, so a renamed or absent resource fails when the
                // template is built rather than later at display time.
                throw new InvalidOperationException($"StaticResource not found for key {key}");
            }

            private object FindByName(string name)
            {
                foreach (var item in parentValues)
                {
                    // Only bindable entries that carry a name scope are searched. A null result
                    // from one scope moves the search on to the next entry instead of ending it.
                    if (item is BindableObject bindable && NameScope.GetNameScope(bindable) is INameScope scope)
                    {
                        var found = scope.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                // Throws when no scope knows the name, so a missing MainListView stops the
                // template from being built rather than leaving the command bindings without a
                // source.
                throw new InvalidOperationException($"Can not find the object referenced by `{name}`");
            }
        }
    }
}
