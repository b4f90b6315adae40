/*
 * Builds, in code, the view tree for a read-only question cell: a ViewCell holding a frame, a grid
 * and a stack with a section header, a tappable question label and an answer label. Styles come
 * from FindStyle, which searches parentValues in order and then the current application's
 * resources. The tap command's source element comes from FindByName, which searches the name
 * scopes of parentValues. Either helper throws KeyNotFoundException when nothing matches, so
 * LoadDataTemplate fails if a style key or MainListView cannot be reached.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Questionnaire.Core.Pages {
    public partial class CustomDataTemplate {
        private sealed partial class ReadOnlyTextTemplateLoader {
            internal object LoadDataTemplate() {
                var cell = new ViewCell();
                NameScope.SetNameScope(cell, new NameScope());

                var frame = new Frame();
                frame.Style = FindStyle("ItemFrameStyle");

                var grid = new Grid();
                grid.Style = FindStyle("CellGridStyle");

                var content = new StackLayout();
                content.VerticalOptions = LayoutOptions.Fill;

                var sectionHeaderLayout = new StackLayout();
                // Path bindings without an explicit source resolve against the cell's inherited
                // BindingContext, so the header shows only when the item's DisplaySectionHeader is
                // true.
                sectionHeaderLayout.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
                sectionHeaderLayout.Style = FindStyle("QuestionHeaderStyle");

                var sectionHeaderLabel = new Label();
                sectionHeaderLabel.SetBinding(Label.TextProperty, "SectionHeader");
                sectionHeaderLabel.Style = FindStyle("HeaderLabelStyle");
                sectionHeaderLayout.Children.Add(sectionHeaderLabel);
                content.Children.Add(sectionHeaderLayout);

                var questionLabel = new Label();
                questionLabel.SetBinding(Label.TextProperty, "Question");
                questionLabel.FontAttributes = FontAttributes.Bold;

                var questionTap = new TapGestureRecognizer();
                // The command is read from the BindingContext of MainListView's Parent, not from
                // the item. MainListView is looked up once per load, so every cell binds to that
                // same element.
                questionTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("Parent.BindingContext.QuestionLabelCommand", source: FindByName("MainListView")));
                // The "." path passes the bound item itself as the command parameter.
                questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                questionLabel.GestureRecognizers.Add(questionTap);
                content.Children.Add(questionLabel);

                var answerLayout = new StackLayout();
                // The answer stays hidden until the item's IsExpanded becomes true.
                answerLayout.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");

                var answerLabel = new Label();
                answerLabel.SetBinding(Label.TextProperty, "TextValue");
                answerLabel.TextColor = Color.Blue;
                answerLayout.Children.Add(answerLabel);
                content.Children.Add(answerLayout);

                grid.Children.Add(content);
                frame.Content = grid;
                cell.View = frame;
                return cell;
            }

            private Style FindStyle(string key) {
                // The first match wins. Dictionaries are searched directly, while elements and
                // applications are searched through their Resources. Values of any other type are
                // skipped.
                foreach (var value in parentValues) {
                    ResourceDictionary resources = null;
                    if (value is ResourceDictionary dictionary)
                        resources = dictionary;
                    else if (value is VisualElement element)
                        resources = element.Resources;
                    else if (value is Application application)
                        resources = application.Resources;

                    if (resources != null && resources.TryGetValue(key, out object found))
                        return (Style)found;
                }

                // This fallback is tried only after every entry in parentValues has missed.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appFound))
                    return (Style)appFound;

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            private object FindByName(string name) {
                foreach (var value in parentValues) {
                    if (value is BindableObject bindable) {
                        // Objects with no name scope return null, and ?. lets the loop move on to
                        // the next value.
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }

                throw new KeyNotFoundException($"Can not find the object referenced by `{name}`");
            }
        }
    }
}
