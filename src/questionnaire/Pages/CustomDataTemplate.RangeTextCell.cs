/*
 * Builds the list cell shown for a range-text question: a styled frame holding a vertical stack
 * with an optional section header, a question row with a required marker, and an expandable row
 * where a "from" and a "to" value are typed, each followed by a unit label. Text, visibility and
 * the two range values bind to the row's own item. Commands and the enabled state come from the
 * element named MainListView, which FindByName locates through the name scopes of the objects in
 * parentValues. FindResource resolves styles and converters by searching parentValues in order and
 * then the application's resources.
 */
using Questionnaire.Core.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Questionnaire.Core.Pages {
    public partial class CustomDataTemplate : global::Xamarin.Forms.ResourceDictionary {
        private sealed partial class RangeTextControlTemplateLoader {
            /// <summary>
            /// Creates a fresh cell on every call, so no view is shared between rows. A resource
            /// key that FindResource cannot resolve yields null, and the cast to Style or
            /// IValueConverter then passes null through instead of throwing.
            /// </summary>
            internal object LoadDataTemplate() {
                var viewCell = new ViewCell();
                // The cell gets its own NameScope object attached before any children are added
                // beneath it.
                NameScope.SetNameScope(viewCell, new NameScope());

                var itemFrame = new Frame();
                itemFrame.Style = (Style)FindResource("ItemFrameStyle");

                var cellGrid = new Grid();
                cellGrid.Style = (Style)FindResource("CellGridStyle");

                var contentLayout = new StackLayout();
                contentLayout.VerticalOptions = LayoutOptions.Fill;

                var sectionHeaderLayout = new StackLayout();
                // Visibility comes from the item's DisplaySectionHeader, so the header stack and
                // its label collapse whenever that property is false.
                sectionHeaderLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
                sectionHeaderLayout.Style = (Style)FindResource("QuestionHeaderStyle");
                {
                    var sectionHeaderLabel = new Label();
                    sectionHeaderLabel.SetBinding(Label.TextProperty, "SectionHeader");
                    sectionHeaderLabel.Style = (Style)FindResource("HeaderLabelStyle");
                    sectionHeaderLayout.Children.Add(sectionHeaderLabel);
                }
                contentLayout.Children.Add(sectionHeaderLayout);

                var questionLayout = new StackLayout();
                questionLayout.Orientation = StackOrientation.Horizontal;
                {
                    var questionLabel = new Label();
                    questionLabel.SetBinding(Label.TextProperty, "Question");
                    questionLabel.FontAttributes = FontAttributes.Bold;

                    var questionTap = new TapGestureRecognizer();
                    // The source is the MainListView element and the path climbs to its parent's
                    // BindingContext, so the tap reaches a command on that context rather than on
                    // the row item.
                    questionTap.SetBinding(TapGestureRecognizer.CommandProperty,
                        new Binding("Parent.BindingContext.QuestionLabelCommand", source: FindByName("MainListView")));
                    // The "." path passes the row item itself as the parameter, which tells the
                    // handler which question was tapped.
                    questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                    questionLabel.GestureRecognizers.Add(questionTap);
                    questionLayout.Children.Add(questionLabel);

                    var requiredButton = new Button();
                    Grid.SetColumn(requiredButton, 5);
                    // The icon is picked by the RequiredControlIconConverter resource from the
                    // item's Incomplete value, and the button is shown only while Mandatory is
                    // true.
                    requiredButton.SetBinding(Button.ImageProperty,
                        new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
                    requiredButton.Margin = new Thickness(30d, 0d, 0d, 0d);
                    requiredButton.Style = (Style)FindResource("ButtonImageStyle");
                    requiredButton.HeightRequest = 24d;
                    requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");
                    questionLayout.Children.Add(requiredButton);
                }
                contentLayout.Children.Add(questionLayout);

                var expandedLayout = new StackLayout();
                expandedLayout.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");
                {
                    // Six columns: the first four size to the from entry, its unit label, the dash
                    // and the to entry. Column 4 takes the remaining width for the second unit
                    // label, and column 5 is a fixed 40-unit column that nothing here is placed
                    // in.
                    var rangeGrid = new Grid();
                    rangeGrid.Style = (Style)FindResource("NoPaddingCellGridStyle");
                    rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });
                    rangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40d) });

                    var fromEntry = new Entry();
                    Grid.SetColumn(fromEntry, 0);
                    // TwoWay so text typed into the box is written back to the item's
                    // RangeTextFrom, capped at 50 characters by MaxLength.
                    fromEntry.SetBinding(Entry.TextProperty, "RangeTextFrom", BindingMode.TwoWay);
                    fromEntry.MaxLength = 50;
                    fromEntry.WidthRequest = 100d;
                    // Editing is allowed only while IsControlEnabled on the context above
                    // MainListView is true, so one value governs every row.
                    fromEntry.SetBinding(VisualElement.IsEnabledProperty,
                        new Binding("Parent.BindingContext.IsControlEnabled", source: FindByName("MainListView")));
                    {
                        // The behavior is set to react to the entry's Unfocused event, invoking
                        // the bound command with the row item as its parameter.
                        var fromBehavior = new EventToCommandBehavior();
                        fromBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
                        fromBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
                        fromBehavior.SetBinding(EventToCommandBehavior.CommandProperty,
                            new Binding("BindingContext.EntryUnfocusedCommand", source: FindByName("MainListView")));
                        fromBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                        fromEntry.Behaviors.Add(fromBehavior);
                    }
                    rangeGrid.Children.Add(fromEntry);

                    var fromUnitLabel = new Label();
                    Grid.SetColumn(fromUnitLabel, 1);
                    fromUnitLabel.SetBinding(Label.TextProperty, "UnitOfMeasure");
                    fromUnitLabel.FontAttributes = FontAttributes.Bold;
                    fromUnitLabel.Margin = new Thickness(10d, 10d, 0d, 0d);
                    // The unit label's visibility is derived from UnitOfMeasure through the
                    // NotVisibleIfBlankConverter resource, while its text shows the same value.
                    fromUnitLabel.SetBinding(VisualElement.IsVisibleProperty,
                        new Binding("UnitOfMeasure", converter: (IValueConverter)FindResource("NotVisibleIfBlankConverter")));
                    rangeGrid.Children.Add(fromUnitLabel);

                    var dashLabel = new Label();
                    Grid.SetColumn(dashLabel, 2);
                    // A fixed separator between the two bounds; it has no binding and stays the
                    // same for every item.
                    dashLabel.Text = "-";
                    dashLabel.TextColor = Color.Blue;
                    dashLabel.Margin = new Thickness(15d, 10d, 15d, 0d);
                    dashLabel.FontSize = 20d;
                    dashLabel.FontAttributes = FontAttributes.Bold;
                    rangeGrid.Children.Add(dashLabel);

                    var toEntry = new Entry();
                    Grid.SetColumn(toEntry, 3);
                    // Mirrors the from entry: TwoWay into RangeTextTo, 50-character limit, and
                    // enabled from the same IsControlEnabled value.
                    toEntry.SetBinding(Entry.TextProperty, "RangeTextTo", BindingMode.TwoWay);
                    toEntry.MaxLength = 50;
                    toEntry.WidthRequest = 100d;
                    toEntry.SetBinding(VisualElement.IsEnabledProperty,
                        new Binding("Parent.BindingContext.IsControlEnabled", source: FindByName("MainListView")));
                    {
                        var toBehavior = new EventToCommandBehavior();
                        toBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
                        toBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
                        toBehavior.SetBinding(EventToCommandBehavior.CommandProperty,
                            new Binding("Parent.BindingContext.EntryUnfocusedCommand", source: FindByName("MainListView")));
                        toBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                        toEntry.Behaviors.Add(toBehavior);
                    }
                    rangeGrid.Children.Add(toEntry);

                    var toUnitLabel = new Label();
                    // Placed in the star-sized column, so this label absorbs any horizontal space
                    // the auto-sized columns leave over.
                    Grid.SetColumn(toUnitLabel, 4);
                    toUnitLabel.SetBinding(Label.TextProperty, "UnitOfMeasure");
                    toUnitLabel.FontAttributes = FontAttributes.Bold;
                    toUnitLabel.Margin = new Thickness(10d, 10d, 0d, 0d);
                    toUnitLabel.SetBinding(VisualElement.IsVisibleProperty,
                        new Binding("UnitOfMeasure", converter: (IValueConverter)FindResource("NotVisibleIfBlankConverter")));
                    rangeGrid.Children.Add(toUnitLabel);

                    expandedLayout.Children.Add(rangeGrid);
                }
                contentLayout.Children.Add(expandedLayout);

                // The tree is closed from the inside out: content stack into the grid, grid into
                // the frame, frame into the cell.
                cellGrid.Children.Add(contentLayout);
                itemFrame.Content = cellGrid;
                viewCell.View = itemFrame;
                return viewCell;
            }

            /// <summary>
            /// The first match wins: each entry of parentValues is checked in order, then
            /// Application.Current.Resources. A parent that is itself a ResourceDictionary is
            /// searched directly. For a resource provider, IsResourcesCreated is checked first, so
            /// only a dictionary that already exists is read. If "ItemFrameStyle" is in both a
            /// parent's dictionary and the application resources, the parent's value is returned.
            /// Null comes back when nothing matches or there is no current application.
            /// </summary>
            private object FindResource(string key) {
                if (parentValues != null) {
                    foreach (var parent in parentValues) {
                        if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryValue))
                            return dictionaryValue;
                        if (parent is IResourcesProvider provider && provider.IsResourcesCreated
                            && provider.Resources.TryGetValue(key, out var providerValue))
                            return providerValue;
                    }
                }
                var applicationResources = Application.Current?.Resources;
                if (applicationResources != null && applicationResources.TryGetValue(key, out var applicationValue))
                    return applicationValue;
                return null;
            }

            /// <summary>
            /// Walks parentValues in order and asks the NameScope attached to each BindableObject
            /// for the name, returning the first non-null hit. Entries without a scope are skipped,
            /// and the result is null when parentValues is null or no scope knows the name.
            /// </summary>
            private object FindByName(string name) {
                if (parentValues == null)
                    return null;
                foreach (var parent in parentValues) {
                    if (parent is BindableObject bindable) {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }
        }
    }
}
