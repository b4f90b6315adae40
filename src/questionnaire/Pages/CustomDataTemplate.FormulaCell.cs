/*
 * Builds in code the visual tree of a list cell for a formula question. The tree is a styled frame
 * holding a white grid, inside which a stack shows an optional section header, a bold tappable
 * question label, and a collapsible row with a disabled numeric entry and its unit.
 * LoadDataTemplate creates each element, binds it to properties of the item's binding context, and
 * resolves static resources and the named list view through ProvideValue. For each lookup,
 * ProvideValue receives the chain of elements from the current one out to the cell, followed by
 * parentValues.
 */
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace Questionnaire.Core.Pages
{
    public partial class CustomDataTemplate : ResourceDictionary
    {
        private sealed partial class FormulaControlTemplateLoader
        {
            /// <summary>
            /// Returns a new ViewCell on every call, so each row gets its own tree; children are
            /// configured before being added to their parents, and the frame becomes the cell's
            /// view last.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var frame = new global::Xamarin.Forms.Frame();
                var cell = new global::Xamarin.Forms.ViewCell();
                // The scope is attached to the cell before any ProvideValue call, because those
                // calls pass it along to resolve names such as MainListView.
                var nameScope = new global::Xamarin.Forms.Internals.NameScope();
                global::Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);

                // The targets run from the styled element outward to the cell, which sets the
                // order in which parents are offered to the resource lookup.
                frame.Style = (global::Xamarin.Forms.Style)ProvideValue(new StaticResourceExtension { Key = "ItemFrameStyle" }, VisualElement.StyleProperty, nameScope, frame, cell);
                // Padding is bound to FrameBorderWidth and the background to FrameBorderColor;
                // since the grid inside is painted white, the padded strip of frame colour shows
                // as a border.
                frame.SetBinding(Xamarin.Forms.Layout.PaddingProperty, new Binding("FrameBorderWidth"));
                frame.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));

                var grid = new global::Xamarin.Forms.Grid();
                grid.Style = (global::Xamarin.Forms.Style)ProvideValue(new StaticResourceExtension { Key = "CellGridStyle" }, VisualElement.StyleProperty, nameScope, grid, frame, cell);
                grid.SetValue(VisualElement.BackgroundColorProperty, Color.White);

                var stackLayout = new global::Xamarin.Forms.StackLayout();
                stackLayout.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);

                var stackLayout0 = new global::Xamarin.Forms.StackLayout();
                // The header block is hidden whenever DisplaySectionHeader is false.
                stackLayout0.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
                stackLayout0.Style = (global::Xamarin.Forms.Style)ProvideValue(new StaticResourceExtension { Key = "QuestionHeaderStyle" }, VisualElement.StyleProperty, nameScope, stackLayout0, stackLayout, grid, frame, cell);

                var label = new global::Xamarin.Forms.Label();
                label.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("SectionHeader"));
                label.Style = (global::Xamarin.Forms.Style)ProvideValue(new StaticResourceExtension { Key = "HeaderLabelStyle" }, VisualElement.StyleProperty, nameScope, label, stackLayout0, stackLayout, grid, frame, cell);
                ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)stackLayout0).Children.Add(label);
                ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)stackLayout).Children.Add(stackLayout0);

                var label0 = new global::Xamarin.Forms.Label();
                label0.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("Question"));
                // FontAttributesConverter turns the invariant string Bold into
                // FontAttributes.Bold, the same conversion XAML attribute text would get.
                label0.SetValue(Xamarin.Forms.Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));

                var tapGestureRecognizer = new global::Xamarin.Forms.TapGestureRecognizer();
                // The target property is BindingExtension.Source because the resolved MainListView
                // is used as a binding source below, not assigned to a property of label0.
                var mainListView = ProvideValue(new ReferenceExtension { Name = "MainListView" }, typeof(global::Xamarin.Forms.Xaml.BindingExtension).GetRuntimeProperty("Source"), nameScope, tapGestureRecognizer, label0, stackLayout, grid, frame, cell);
                // The command comes from the binding context of the list view's parent, while
                // CommandParameter binds with path dot to the whole row item.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("Parent.BindingContext.QuestionLabelCommand", source: mainListView));
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                label0.GestureRecognizers.Add(tapGestureRecognizer);
                ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)stackLayout).Children.Add(label0);

                var stackLayout1 = new global::Xamarin.Forms.StackLayout();
                // The entry row and its unit are visible only while IsExpanded is true.
                stackLayout1.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Binding("IsExpanded"));

                var stackLayout2 = new global::Xamarin.Forms.StackLayout();
                stackLayout2.SetValue(Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Horizontal);
                stackLayout2.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);

                var entry = new global::Xamarin.Forms.Entry();
                // The target property is BindingExtension.Converter because the resource feeds the
                // binding on the next line rather than a property of the entry.
                var floatConverter = (IValueConverter)ProvideValue(new StaticResourceExtension { Key = "FloatConverter" }, typeof(global::Xamarin.Forms.Xaml.BindingExtension).GetRuntimeProperty("Converter"), nameScope, entry, stackLayout2, stackLayout1, stackLayout, grid, frame, cell);
                // FloatConverter maps between the entry text and FloatValue in both directions;
                // the entry is disabled a few lines below, so the user cannot type into it.
                entry.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding("FloatValue", BindingMode.TwoWay, floatConverter));
                entry.SetValue(Xamarin.Forms.VisualElement.WidthRequestProperty, 200.0);
                // The entry is 200 units wide and its text is capped at 20 characters.
                entry.SetValue(Xamarin.Forms.InputView.MaxLengthProperty, 20);
                entry.SetValue(Xamarin.Forms.VisualElement.IsEnabledProperty, false);
                ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)stackLayout2).Children.Add(entry);

                var label1 = new global::Xamarin.Forms.Label();
                label1.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("UnitOfMeasure"));
                label1.SetValue(Xamarin.Forms.Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));
                // A margin of 10 on the left and top only, with no right or bottom margin.
                label1.SetValue(Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(10.0, 10.0, 0.0, 0.0));
                ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)stackLayout2).Children.Add(label1);

                ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)stackLayout1).Children.Add(stackLayout2);
                ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)stackLayout).Children.Add(stackLayout1);
                grid.Children.Add(stackLayout);
                frame.SetValue(ContentView.ContentProperty, grid);
                cell.View = frame;
                return cell;
            }

            /// <summary>
            /// Creates a service provider that answers both IProvideValueTarget and
            /// IReferenceProvider with one SimpleValueTargetProvider, then asks the extension for
            /// its value. Targets come before parentValues, so for the converter the chain entry,
            /// stackLayout2, stackLayout1, stackLayout, grid, frame, cell is offered before any
            /// outer parents.
            /// </summary>
            private object ProvideValue(IMarkupExtension extension, object targetProperty, INameScope nameScope, params object[] targets)
            {
                var serviceProvider = new XamlServiceProvider();
                var valueTargetProvider = new SimpleValueTargetProvider(targets.Concat(parentValues).ToArray(), targetProperty, nameScope);
                serviceProvider.Add(typeof(IProvideValueTarget), valueTargetProvider);
                serviceProvider.Add(typeof(IReferenceProvider), valueTargetProvider);
                return extension.ProvideValue(serviceProvider);
            }
        }
    }
}
