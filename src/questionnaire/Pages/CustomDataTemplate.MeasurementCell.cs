/*
 * Builds, in code, the list cell for a measurement question: a styled frame around a white grid
 * that holds a section header, a tappable bold question label and a collapsible row with the value
 * and its unit. Styles are looked up by resource key, and the tap command is taken from the
 * element named "MainListView". Both lookups go through CreateServiceProvider. It hands the lookup
 * a chain made of the element being set, its enclosing elements from innermost outward, and then
 * parentValues.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace Questionnaire.Core.Pages
{
    public partial class CustomDataTemplate: ResourceDictionary
    {
        private sealed partial class MeasurementQuestionTemplate
        {
            internal object LoadDataTemplate()
            {
                var viewCell = new ViewCell();
                var frame = new Frame();
                var grid = new Grid();
                var questionStack = new StackLayout();
                var headerStack = new StackLayout();
                var headerLabel = new Label();
                var questionLabel = new Label();
                var tapGestureRecognizer = new TapGestureRecognizer();
                var detailStack = new StackLayout();
                var valueStack = new StackLayout();
                var valueEntry = new Entry();
                var unitLabel = new Label();

                // The scope is attached to the cell before any lookup, because every GetStyle and
                // reference call below receives it to resolve names.
                var nameScope = new NameScope();
                NameScope.SetNameScope(viewCell, nameScope);

                frame.Style = GetStyle("ItemFrameStyle", nameScope, frame, viewCell);
                // The frame's padding and background come from the item, so they show as a border
                // of that width and colour around the grid.
                frame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
                frame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");

                grid.Style = GetStyle("CellGridStyle", nameScope, grid, frame, viewCell);
                // This is set after the style, so white replaces any background the style gives
                // the grid.
                grid.BackgroundColor = Color.White;

                questionStack.VerticalOptions = LayoutOptions.Fill;

                headerStack.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
                // Targets run from the element being styled out to the cell, matching how it will
                // be nested.
                headerStack.Style = GetStyle("QuestionHeaderStyle", nameScope, headerStack, questionStack, grid, frame, viewCell);

                headerLabel.SetBinding(Label.TextProperty, "SectionHeader");
                headerLabel.Style = GetStyle("HeaderLabelStyle", nameScope, headerLabel, headerStack, questionStack, grid, frame, viewCell);
                headerStack.Children.Add(headerLabel);
                questionStack.Children.Add(headerStack);

                questionLabel.SetBinding(Label.TextProperty, "Question");
                questionLabel.FontAttributes = FontAttributes.Bold;

                var mainListViewReference = new ReferenceExtension { Name = "MainListView" };
                // The target property is null because this resolves a named element rather than
                // setting a property.
                var mainListView = mainListViewReference.ProvideValue(
                    CreateServiceProvider(null, nameScope, tapGestureRecognizer, questionLabel, questionStack, grid, frame, viewCell));
                // The path starts at the list view, so the command is read from the binding
                // context of the list view's parent, not from the row's item.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("Parent.BindingContext.QuestionLabelCommand", source: mainListView));
                // The path "." passes the row's own item to the command.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                questionLabel.GestureRecognizers.Add(tapGestureRecognizer);
                questionStack.Children.Add(questionLabel);

                // The value row shows only while the item's IsExpanded is true.
                detailStack.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");

                valueStack.Orientation = StackOrientation.Horizontal;
                valueStack.HorizontalOptions = LayoutOptions.Start;

                // The binding is two-way, but the entry is disabled just below, so the user cannot
                // type into it while it stays that way; MaxLength caps the text at 20 characters.
                valueEntry.SetBinding(Entry.TextProperty, "TextValue", BindingMode.TwoWay);
                valueEntry.MaxLength = 20;
                valueEntry.IsEnabled = false;
                valueEntry.WidthRequest = 200d;
                valueStack.Children.Add(valueEntry);

                unitLabel.SetBinding(Label.TextProperty, "UnitOfMeasure");
                unitLabel.FontAttributes = FontAttributes.Bold;
                unitLabel.Margin = new Thickness(10d, 10d, 0d, 0d);
                valueStack.Children.Add(unitLabel);

                detailStack.Children.Add(valueStack);
                questionStack.Children.Add(detailStack);
                grid.Children.Add(questionStack);

                frame.Content = grid;
                viewCell.View = frame;
                return viewCell;
            }

            /// <summary>
            /// Resolves a style by key against VisualElement.StyleProperty and casts the result to
            /// Style.
            /// </summary>
            private Style GetStyle(string key, INameScope nameScope, params object[] targets)
            {
                var extension = new StaticResourceExtension { Key = key };
                return (Style)extension.ProvideValue(CreateServiceProvider(VisualElement.StyleProperty, nameScope, targets));
            }

            private IServiceProvider CreateServiceProvider(object targetProperty, INameScope nameScope, params object[] targets)
            {
                // For example, two targets and three parentValues give an array of five: the
                // targets at indexes 0 and 1, then parentValues at 2 to 4.
                var objectAndParents = new object[targets.Length + parentValues.Length];
                Array.Copy(targets, 0, objectAndParents, 0, targets.Length);
                Array.Copy(parentValues, 0, objectAndParents, targets.Length, parentValues.Length);

                var valueTargetProvider = new SimpleValueTargetProvider(objectAndParents, targetProperty, nameScope);
                var serviceProvider = new XamlServiceProvider();
                // One provider object is registered under both interfaces, so target lookups and
                // name lookups share the same chain and scope.
                serviceProvider.Add(typeof(IProvideValueTarget), valueTargetProvider);
                serviceProvider.Add(typeof(IReferenceProvider), valueTargetProvider);
                return serviceProvider;
            }
        }
    }
}
