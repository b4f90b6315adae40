/*
 * Builds, in code, the list cell for a time-entry question on the submit page. The cell is a
 * framed card with an optional section header, a question row with required and not-applicable
 * icons, and an expandable row holding a text entry, a dropdown button and a "Set Time" button.
 * Visual properties bind to the row item. Every command binds to the binding context of the
 * element named "MainListView" and receives the row item as its parameter. Styles and converters
 * are looked up by key, first in the objects held in parentValues and then in the application
 * resources; the named list view is found through those objects' name scopes.
 */
using System.Linq;
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Questionnaire.Core.Pages {
    public partial class SubmitPage : BasePage<SubmitViewModel> {
        private sealed partial class QuestionItemTemplate {
            internal object LoadDataTemplate() {
                var cell = new ViewCell();
                var itemFrame = new Frame();
                var cellGrid = new Grid();
                var cellStack = new StackLayout();
                // The list view is resolved once per template load and then shared as the binding
                // Source of every command below; it is null when no name scope in parentValues
                // knows the name.
                var mainListView = FindReference("MainListView");

                itemFrame.Style = (Style)FindResource("ItemFrameStyle");
                // The frame's padding is bound to FrameBorderWidth and its background to
                // FrameBorderColor. Only the padding strip around the white cellGrid shows that
                // color, so the width becomes the border thickness; for example, 2 gives a 2-unit
                // colored edge.
                itemFrame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
                itemFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));

                cellGrid.Style = (Style)FindResource("CellGridStyle");
                // Setting the white background after the style makes it a local value, which takes
                // precedence over any background the style sets.
                cellGrid.BackgroundColor = Color.White;

                cellStack.VerticalOptions = LayoutOptions.Fill;

                // Section header
                var headerStack = new StackLayout();
                // When DisplaySectionHeader is false, the header is hidden and takes no space in
                // the layout.
                headerStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
                headerStack.Style = (Style)FindResource("QuestionHeaderStyle");
                var headerLabel = new Label();
                headerLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
                headerLabel.Style = (Style)FindResource("HeaderLabelStyle");
                headerStack.Children.Add(headerLabel);
                cellStack.Children.Add(headerStack);

                // Question row
                var questionGrid = new Grid {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                // The star column gives the question text all remaining width, so the two
                // auto-sized icon columns stay at the right edge.
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var questionLabel = new Label();
                Grid.SetColumn(questionLabel, 0);
                questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));
                questionLabel.FontAttributes = FontAttributes.Bold;
                var questionTap = new TapGestureRecognizer();
                // Setting Source to the list view makes the path resolve against the list view's
                // BindingContext rather than the row item. The "." parameter then hands the row
                // item itself to the command, so one command serves every row.
                questionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.QuestionLabelCommand") { Source = mainListView });
                questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                questionLabel.GestureRecognizers.Add(questionTap);
                questionGrid.Children.Add(questionLabel);

                var requiredIcon = new ImageButton();
                Grid.SetColumn(requiredIcon, 1);
                // The converter picks the icon image from Incomplete, while visibility follows
                // Mandatory. A question that is not mandatory shows no icon whatever its
                // Incomplete value.
                requiredIcon.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete") { Converter = (IValueConverter)FindResource("RequiredControlIconConverter") });
                requiredIcon.Margin = new Thickness(30, 0, 0, 0);
                requiredIcon.Style = (Style)FindResource("ButtonIconStyle");
                requiredIcon.HeightRequest = 24;
                requiredIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mandatory"));
                questionGrid.Children.Add(requiredIcon);

                var notApplicableButton = new ImageButton();
                Grid.SetColumn(notApplicableButton, 2);
                // The image reflects the item's NotApplicable value through the converter, and a
                // tap runs ChangeNACommand with the row item.
                notApplicableButton.SetBinding(ImageButton.SourceProperty, new Binding("NotApplicable") { Converter = (IValueConverter)FindResource("NAImageConverter") });
                notApplicableButton.Style = (Style)FindResource("ButtonIconStyle");
                notApplicableButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ChangeNACommand") { Source = mainListView });
                notApplicableButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                questionGrid.Children.Add(notApplicableButton);

                cellStack.Children.Add(questionGrid);

                // Expanded time entry
                var expandedStack = new StackLayout();
                // The whole time-entry row is shown only while the item's IsExpanded is true.
                expandedStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpanded"));

                var timeGrid = new Grid {
                    Padding = new Thickness(0, 0, 0, 0),
                    Margin = new Thickness(0, 0, 0, 0)
                };
                timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var entryStack = new StackLayout { BackgroundColor = Color.White };
                Grid.SetColumn(entryStack, 0);
                // A light-gray stack with 1-unit padding around a white child draws a one-unit
                // gray outline around the entry; the dropdown below uses the same pattern.
                var entryBorder = new StackLayout {
                    BackgroundColor = Color.LightGray,
                    Padding = new Thickness(1)
                };
                var textEntry = new Entry();
                // The two-way binding writes typed text back to EditorText on the row item, and
                // input is capped at 1000 characters.
                textEntry.SetBinding(Entry.TextProperty, new Binding("EditorText", BindingMode.TwoWay));
                textEntry.IsEnabled = true;
                textEntry.MaxLength = 1000;
                // The behavior is configured with the event name "Unfocused" and bound to
                // EntryUnfocusedCommand, with the row item as its parameter.
                var unfocusedBehavior = new EventToCommandBehavior();
                unfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
                unfocusedBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
                unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand") { Source = mainListView });
                unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                textEntry.Behaviors.Add(unfocusedBehavior);
                entryBorder.Children.Add(textEntry);
                entryStack.Children.Add(entryBorder);
                timeGrid.Children.Add(entryStack);

                var dropdownStack = new StackLayout { BackgroundColor = Color.White };
                Grid.SetColumn(dropdownStack, 1);
                var dropdownBorder = new StackLayout {
                    BackgroundColor = Color.LightGray,
                    Padding = new Thickness(1)
                };
                var dropdownButton = new ImageButton();
                dropdownButton.Source = ImageSource.FromFile("dropdown.png");
                dropdownButton.Style = (Style)FindResource("ButtonIconStyle");
                dropdownButton.BackgroundColor = Color.White;
                dropdownButton.HeightRequest = 34;
                dropdownButton.WidthRequest = 36;
                // The dropdown runs ShowTimestampCommand, resolved through the list view's
                // context, with the row item as its parameter.
                dropdownButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ShowTimestampCommand", BindingMode.TwoWay) { Source = mainListView });
                dropdownButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                dropdownBorder.Children.Add(dropdownButton);
                dropdownStack.Children.Add(dropdownBorder);
                timeGrid.Children.Add(dropdownStack);

                var setTimeButton = new Button();
                Grid.SetColumn(setTimeButton, 2);
                setTimeButton.Text = "Set Time";
                setTimeButton.WidthRequest = 100;
                setTimeButton.FontSize = 14;
                setTimeButton.HeightRequest = 34;
                // "Set Time" runs SetTimeCommand, resolved through the list view's context, with
                // the row item as its parameter.
                setTimeButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.SetTimeCommand") { Source = mainListView });
                setTimeButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                timeGrid.Children.Add(setTimeButton);

                expandedStack.Children.Add(timeGrid);
                cellStack.Children.Add(expandedStack);

                cellGrid.Children.Add(cellStack);
                itemFrame.Content = cellGrid;
                // The final nesting is cell, then frame, then white grid, then vertical stack of
                // header, question row and expanded row.
                cell.View = itemFrame;
                return cell;
            }

            private object FindResource(string key) {
                // Providers are checked in parentValues order, and the first one that has created
                // its resources and holds the key wins. The IsResourcesCreated check skips
                // providers whose dictionary has not been created yet.
                foreach (var provider in parentValues.OfType<IResourcesProvider>()) {
                    if (provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out var value))
                        return value;
                }
                // If no parent holds the key, the application resources are searched. The result
                // stays null when the key is absent or there is no current application, and the
                // callers' casts then produce null styles or converters.
                object appValue = null;
                Application.Current?.Resources?.TryGetValue(key, out appValue);
                return appValue;
            }

            private object FindReference(string name) {
                // Entries that are not BindableObject are skipped, and the first name scope that
                // returns a match wins; null means no scope in parentValues holds the name.
                foreach (var parent in parentValues.OfType<BindableObject>()) {
                    var value = NameScope.GetNameScope(parent)?.FindByName(name);
                    if (value != null)
                        return value;
                }
                return null;
            }
        }
    }
}
