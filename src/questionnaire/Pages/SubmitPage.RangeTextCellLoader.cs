/*
 * Builds in code the list cell for a range-type question: a section header, a question row with a
 * required icon and a not-applicable icon, and a row of "from" and "to" text entries with unit
 * labels, all wrapped in a frame. Per-row values bind to the cell's own item. Commands and the
 * enabled flag bind to the BindingContext of the element named MainListView, so each row calls
 * page-level commands and passes its item as the parameter. Styles and converters come from
 * FindResource, and MainListView comes from FindByName. Both search parentValues before anything
 * else.
 */
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace Questionnaire.Core.Pages {
    public partial class SubmitPage : BasePage<SubmitViewModel> {

        private sealed partial class QuestionCellTemplate {

            /// <summary>
            /// Each call builds a new, separate tree of views and returns it as a ViewCell typed as
            /// object.
            /// </summary>
            internal object LoadDataTemplate() {
                var cell = new ViewCell();
                // Gives each cell its own NameScope instead of sharing one across cells.
                Xamarin.Forms.Internals.NameScope.SetNameScope(cell, new Xamarin.Forms.Internals.NameScope());

                // Looked up once and reused as the binding source for every page-level command in
                // this cell. If it is not found, the value is null.
                var mainListView = FindByName("MainListView");

                var sectionHeaderLabel = new Label();
                sectionHeaderLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
                sectionHeaderLabel.Style = (Style)FindResource("HeaderLabelStyle");

                var sectionHeader = new StackLayout();
                // The whole header block, including its label, is shown only when
                // DisplaySectionHeader is true.
                sectionHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
                sectionHeader.Style = (Style)FindResource("QuestionHeaderStyle");
                sectionHeader.Children.Add(sectionHeaderLabel);

                var questionGrid = new Grid {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                // The question text takes all leftover width, and the two icon columns size to
                // their content.
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var questionLabel = new Label { FontAttributes = FontAttributes.Bold };
                Grid.SetColumn(questionLabel, 0);
                questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));
                var questionTap = new TapGestureRecognizer();
                // The "." parameter binding passes the row's item to QuestionLabelCommand, so one
                // page-level command can serve every row.
                questionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.QuestionLabelCommand", source: mainListView));
                questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                questionLabel.GestureRecognizers.Add(questionTap);
                questionGrid.Children.Add(questionLabel);

                var requiredButton = new ImageButton();
                Grid.SetColumn(requiredButton, 1);
                // The icon image is chosen from Incomplete through the converter, but the button
                // only appears when Mandatory is true.
                requiredButton.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
                requiredButton.Margin = new Thickness(30, 0, 0, 0);
                requiredButton.Style = (Style)FindResource("ButtonIconStyle");
                requiredButton.HeightRequest = 24;
                requiredButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mandatory"));
                questionGrid.Children.Add(requiredButton);

                var notApplicableButton = new ImageButton();
                Grid.SetColumn(notApplicableButton, 2);
                notApplicableButton.SetBinding(ImageButton.SourceProperty, new Binding("NotApplicable", converter: (IValueConverter)FindResource("NAImageConverter")));
                notApplicableButton.Style = (Style)FindResource("ButtonIconStyle");
                // Tapping sends the row item to ChangeNACommand, and the icon follows the item's
                // NotApplicable value.
                notApplicableButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ChangeNACommand", source: mainListView));
                notApplicableButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                questionGrid.Children.Add(notApplicableButton);

                var rangeGrid = new Grid();
                rangeGrid.Style = (Style)FindResource("NoPaddingCellGridStyle");
                // Columns: 0 is the from entry, 1 its unit, 2 the dash, 3 the to entry and 4 its
                // unit. Column 4 is the Star column, so it takes the leftover width. Column 5
                // stays empty at a fixed 40.
                rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

                rangeGrid.Children.Add(CreateRangeEntry("RangeTextFrom", 0, mainListView));
                rangeGrid.Children.Add(CreateUnitLabel(1));

                var separatorLabel = new Label {
                    Text = "-",
                    TextColor = Color.Blue,
                    Margin = new Thickness(15, 10, 15, 0),
                    FontSize = 20,
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetColumn(separatorLabel, 2);
                rangeGrid.Children.Add(separatorLabel);

                rangeGrid.Children.Add(CreateRangeEntry("RangeTextTo", 3, mainListView));
                rangeGrid.Children.Add(CreateUnitLabel(4));

                var rangeLayout = new StackLayout();
                // The range row is hidden until the item's IsExpanded is true.
                rangeLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpanded"));
                rangeLayout.Children.Add(rangeGrid);

                var contentLayout = new StackLayout { VerticalOptions = LayoutOptions.Fill };
                contentLayout.Children.Add(sectionHeader);
                contentLayout.Children.Add(questionGrid);
                contentLayout.Children.Add(rangeLayout);

                var cellGrid = new Grid();
                cellGrid.Style = (Style)FindResource("CellGridStyle");
                // The grid's white background fills the frame's interior. Because the frame's
                // padding binds to FrameBorderWidth and its background to FrameBorderColor, the
                // colour shows only as a border of that width. For example, a width of 2 gives a
                // 2-unit coloured edge.
                cellGrid.BackgroundColor = Color.White;
                cellGrid.Children.Add(contentLayout);

                var frame = new Frame();
                frame.Style = (Style)FindResource("ItemFrameStyle");
                frame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
                frame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));
                frame.Content = cellGrid;

                cell.View = frame;
                return cell;
            }

            /// <summary>
            /// Both range entries share this setup and differ only in the item property they edit
            /// and their grid column.
            /// </summary>
            private Entry CreateRangeEntry(string path, int column, object mainListView) {
                var entry = new Entry {
                    MaxLength = 50,
                    WidthRequest = 100
                };
                Grid.SetColumn(entry, column);
                // TwoWay writes the typed text straight back to the item's property. MaxLength
                // caps it at 50 characters.
                entry.SetBinding(Entry.TextProperty, new Binding(path, BindingMode.TwoWay));
                // The enabled state comes from the page-level IsControlEnabled, so every row's
                // entries are enabled or disabled together.
                entry.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsControlEnabled", source: mainListView));

                var unfocusedBehavior = new EventToCommandBehavior();
                // When focus leaves the entry, EntryUnfocusedCommand runs with the row item as its
                // parameter. This happens after the TwoWay binding has already pushed the text.
                unfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
                unfocusedBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
                unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: mainListView));
                unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                entry.Behaviors.Add(unfocusedBehavior);

                return entry;
            }

            /// <summary>
            /// Both unit labels show the same UnitOfMeasure, whether they sit beside the from entry
            /// or the to entry.
            /// </summary>
            private Label CreateUnitLabel(int column) {
                var label = new Label {
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(10, 10, 0, 0)
                };
                Grid.SetColumn(label, column);
                label.SetBinding(Label.TextProperty, new Binding("UnitOfMeasure"));
                // Visibility is computed from the same UnitOfMeasure value through the
                // NotVisibleIfBlankConverter resource.
                label.SetBinding(VisualElement.IsVisibleProperty, new Binding("UnitOfMeasure", converter: (IValueConverter)FindResource("NotVisibleIfBlankConverter")));
                return label;
            }

            /// <summary>
            /// Checks each VisualElement in parentValues in order and returns the first one whose
            /// Resources holds the key, then falls back to application resources. If neither has
            /// it, the result is null. For example, a key defined both on a parent and in the
            /// application resolves to the parent's value.
            /// </summary>
            private object FindResource(string key) {
                if (parentValues != null) {
                    foreach (var parent in parentValues) {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value)) {
                            return value;
                        }
                    }
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue)) {
                    return appValue;
                }
                return null;
            }

            /// <summary>
            /// Searches the NameScope of each BindableObject in parentValues in order and returns
            /// the first non-null match. If parentValues is null or no scope knows the name, the
            /// result is null.
            /// </summary>
            private object FindByName(string name) {
                if (parentValues == null) {
                    return null;
                }
                foreach (var parent in parentValues) {
                    if (parent is BindableObject bindable) {
                        var found = Xamarin.Forms.Internals.NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null) {
                            return found;
                        }
                    }
                }
                return null;
            }
        }
    }
}
