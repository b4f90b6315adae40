/*
 * Builds in code the visual tree for one list row of a timestamp question: a framed card with an
 * optional section header, the question text with a required-marker button, and an expandable
 * answer row holding a text entry, a dropdown button and a "Set Time" button. LoadDataTemplate
 * assembles the tree and binds each element either to the row's own item or, through the element
 * named "MainListView", to commands on that list view's Parent's binding context. FindResource and
 * FindByName search parentValues in order for styles, converters and named elements, and throw
 * XamlParseException when nothing matches.
 */
using Questionnaire.Core.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    public partial class CustomDataTemplate : ResourceDictionary {

        private sealed partial class TimestampControlTemplateLoader {

            /// <summary>
            /// Each call builds a fresh ViewCell, so every row gets its own tree; plain paths such
            /// as "Question" resolve against the row's item, while "." hands that item itself to a
            /// command as its parameter.
            /// </summary>
            internal object LoadDataTemplate() {
                var cell = new ViewCell();
                // A new name scope per cell keeps each row's scope separate from the page's and
                // from other rows'.
                NameScope.SetNameScope(cell, new NameScope());

                var frame = new Frame();
                frame.Style = (Style)FindResource("ItemFrameStyle");

                var cellGrid = new Grid();
                cellGrid.Style = (Style)FindResource("CellGridStyle");

                var contentStack = new StackLayout { VerticalOptions = LayoutOptions.Fill };

                var headerStack = new StackLayout();
                headerStack.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
                headerStack.Style = (Style)FindResource("QuestionHeaderStyle");

                var headerLabel = new Label();
                headerLabel.SetBinding(Label.TextProperty, "SectionHeader");
                headerLabel.Style = (Style)FindResource("HeaderLabelStyle");
                headerStack.Children.Add(headerLabel);
                contentStack.Children.Add(headerStack);

                var questionRow = new StackLayout { Orientation = StackOrientation.Horizontal };

                var questionLabel = new Label();
                questionLabel.SetBinding(Label.TextProperty, "Question");
                questionLabel.FontAttributes = FontAttributes.Bold;

                // Looked up on every call; command bindings below use it as their source so that
                // "Parent.BindingContext" reaches the object holding the commands, not the row
                // item.
                var mainListView = FindByName("MainListView");

                var questionTap = new TapGestureRecognizer();
                // Tapping the question text runs QuestionLabelCommand with the row item as
                // parameter.
                questionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("Parent.BindingContext.QuestionLabelCommand", source: mainListView));
                questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                questionLabel.GestureRecognizers.Add(questionTap);
                questionRow.Children.Add(questionLabel);

                var requiredButton = new Button();
                // The icon follows the item's Incomplete flag through
                // RequiredControlIconConverter; no command is bound, so the button serves only as
                // a marker, shown only while Mandatory is true.
                requiredButton.SetBinding(Button.ImageProperty, new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
                requiredButton.Margin = new Thickness(30, 0, 0, 0);
                requiredButton.Style = (Style)FindResource("ButtonImageStyle");
                requiredButton.HeightRequest = 24;
                requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");
                questionRow.Children.Add(requiredButton);
                contentStack.Children.Add(questionRow);

                var answerPanel = new StackLayout();
                // The whole answer area stays hidden until the item's IsExpanded is true.
                answerPanel.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");

                var answerGrid = new Grid {
                    Padding = new Thickness(0, 0, 0, 0),
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // Column 0 takes all width the Auto columns leave over, so the entry stretches
                // while the buttons keep their requested sizes.
                answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var answerColumn = new StackLayout { BackgroundColor = Color.White };
                Grid.SetColumn(answerColumn, 0);

                // A light gray stack padded by 1 around the entry shows as a one-unit border line.
                var answerBorder = new StackLayout {
                    BackgroundColor = Color.LightGray,
                    Padding = new Thickness(1)
                };

                var answerEntry = new Entry {
                    IsEnabled = true,
                    MaxLength = 1000
                };
                // TwoWay writes typed text back into the item's EditorText; MaxLength caps input
                // at 1000 characters.
                answerEntry.SetBinding(Entry.TextProperty, new Binding("EditorText", BindingMode.TwoWay));

                var unfocusedBehavior = new EventToCommandBehavior();
                // The behavior is wired to the entry's Unfocused event and sends the row item to
                // EntryUnfocusedCommand.
                unfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
                unfocusedBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
                unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("Parent.BindingContext.EntryUnfocusedCommand", source: mainListView));
                unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                answerEntry.Behaviors.Add(unfocusedBehavior);

                answerBorder.Children.Add(answerEntry);
                answerColumn.Children.Add(answerBorder);
                answerGrid.Children.Add(answerColumn);

                var timestampColumn = new StackLayout { BackgroundColor = Color.White };
                Grid.SetColumn(timestampColumn, 1);

                var timestampBorder = new StackLayout {
                    BackgroundColor = Color.LightGray,
                    Padding = new Thickness(1)
                };

                var timestampButton = new Button();
                // The dropdown image is loaded from a file name, not through the resource lookup,
                // so a missing file does not throw here.
                timestampButton.SetValue(Button.ImageProperty, ImageSource.FromFile("dropdown.png"));
                timestampButton.BackgroundColor = Color.White;
                timestampButton.HeightRequest = 34;
                timestampButton.WidthRequest = 36;
                // Opens the timestamp choice for this row by passing the row item to
                // ShowTimestampCommand.
                timestampButton.SetBinding(Button.CommandProperty, new Binding("Parent.BindingContext.ShowTimestampCommand", BindingMode.OneWay, source: mainListView));
                timestampButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                timestampBorder.Children.Add(timestampButton);
                timestampColumn.Children.Add(timestampBorder);
                answerGrid.Children.Add(timestampColumn);

                var setTimeButton = new Button {
                    Text = "Set Time",
                    WidthRequest = 80,
                    FontSize = 16,
                    HeightRequest = 30
                };
                Grid.SetColumn(setTimeButton, 2);
                // The "Set Time" button sits in column 2 and passes the row item to
                // SetTimeCommand.
                setTimeButton.SetBinding(Button.CommandProperty, new Binding("Parent.BindingContext.SetTimeCommand", source: mainListView));
                setTimeButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                answerGrid.Children.Add(setTimeButton);

                answerPanel.Children.Add(answerGrid);
                contentStack.Children.Add(answerPanel);
                // The tree is closed from the inside out: grid into frame, frame into the cell's
                // View.
                cellGrid.Children.Add(contentStack);
                frame.Content = cellGrid;
                cell.View = frame;
                return cell;
            }

            /// <summary>
            /// Walks parentValues in order and returns the first hit: a parent that is itself a
            /// ResourceDictionary is searched directly, a resource provider only if its resources
            /// were created; e.g. "ItemFrameStyle" found in an earlier parent wins over the same
            /// key in the application.
            /// </summary>
            private object FindResource(string key) {
                foreach (var parent in parentValues) {
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryValue))
                        return dictionaryValue;
                    if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out var providerValue))
                        return providerValue;
                }
                // Application resources are the last fallback and are skipped when no
                // Application.Current exists, leading straight to the exception.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return applicationValue;
                throw new XamlParseException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Only parents that carry a name scope are searched; the first non-null match wins, so
            /// an earlier parent's "MainListView" shadows a later one.
            /// </summary>
            private object FindByName(string name) {
                foreach (var parent in parentValues) {
                    if (parent is BindableObject bindable && NameScope.GetNameScope(bindable) is INameScope scope) {
                        var element = scope.FindByName(name);
                        if (element != null)
                            return element;
                    }
                }
                throw new XamlParseException($"Can not find the object referenced by `{name}`");
            }
        }
    }
}
