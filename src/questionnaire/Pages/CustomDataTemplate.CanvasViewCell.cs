/*
 * Builds, in code, the list cell for a canvas-type question: a framed white grid holding an
 * optional section header, the bold question text, a button that opens the canvas and a
 * required-field icon. Every style and the converter come from FindResource, which searches
 * parentValues before the application's resources. The canvas button's command is not on the item;
 * it is reached through the element named MainListView, which FindByName locates in the name
 * scopes of parentValues.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    public partial class CustomDataTemplate : global::Xamarin.Forms.ResourceDictionary
    {
        private sealed partial class CanvasViewControlTemplateLoader
        {
            /// <summary>
            /// Nests Frame, Grid, content StackLayout and question StackLayout, which holds the
            /// header stack above the question grid, and returns the ViewCell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                // Each cell built here gets a fresh name scope of its own.
                NameScope.SetNameScope(cell, new NameScope());

                var frame = new Frame();
                // FindResource returns null for an unknown key, so a missing style leaves the
                // element unstyled rather than throwing.
                frame.Style = (Style)FindResource("ItemFrameStyle");
                // The frame's padding and background show around the white cell grid, so
                // FrameBorderWidth and FrameBorderColor act as the border's thickness and colour.
                frame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
                frame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));

                var cellGrid = new Grid
                {
                    Style = (Style)FindResource("CellGridStyle"),
                    BackgroundColor = Color.White
                };

                var contentStack = new StackLayout { VerticalOptions = LayoutOptions.Fill };
                var questionStack = new StackLayout { Orientation = StackOrientation.Vertical };

                var sectionHeaderStack = new StackLayout();
                sectionHeaderStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
                sectionHeaderStack.Style = (Style)FindResource("QuestionHeaderStyle");

                var sectionHeaderLabel = new Label();
                sectionHeaderLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
                sectionHeaderLabel.Style = (Style)FindResource("HeaderLabelStyle");
                sectionHeaderStack.Children.Add(sectionHeaderLabel);
                questionStack.Children.Add(sectionHeaderStack);

                var questionGrid = new Grid { Style = (Style)FindResource("NoPaddingCellGridStyle") };
                // Column 0 takes all remaining width for the question text; columns 1 and 2 size
                // to their buttons.
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var questionLabel = new Label();
                Grid.SetColumn(questionLabel, 0);
                questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));
                questionLabel.FontAttributes = FontAttributes.Bold;
                questionGrid.Children.Add(questionLabel);

                var canvasButton = new Button();
                Grid.SetColumn(canvasButton, 1);
                canvasButton.SetBinding(Button.ImageProperty, new Binding("CanvasImageFile"));
                canvasButton.HeightRequest = 26;
                canvasButton.WidthRequest = 40;
                // The cell's binding context is the item, so the path starts at MainListView and
                // climbs to its parent's binding context to reach GotoCanvasViewCommand.
                canvasButton.SetBinding(Button.CommandProperty, new Binding("Parent.BindingContext.GotoCanvasViewCommand", source: FindByName("MainListView")));
                // The path "." passes the bound item itself as the command parameter.
                canvasButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                questionGrid.Children.Add(canvasButton);

                var mandatoryButton = new Button();
                Grid.SetColumn(mandatoryButton, 2);
                mandatoryButton.SetBinding(Button.ImageProperty, new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
                mandatoryButton.Style = (Style)FindResource("ButtonImageStyle");
                mandatoryButton.HeightRequest = 26;
                mandatoryButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mandatory"));
                questionGrid.Children.Add(mandatoryButton);

                questionStack.Children.Add(questionGrid);
                contentStack.Children.Add(questionStack);
                cellGrid.Children.Add(contentStack);
                frame.Content = cellGrid;
                cell.View = frame;
                return cell;
            }

            /// <summary>
            /// Walks parentValues in order and returns the first match, taken from a plain
            /// ResourceDictionary or from a provider's Resources. A provider is checked only once
            /// IsResourcesCreated is true, so its dictionary is not created just for the lookup.
            /// The application's resources come last, and null is returned when nothing matches.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var value in parentValues)
                {
                    if (value is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var resource))
                        return resource;
                    if (value is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out resource))
                        return resource;
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appResource))
                    return appResource;
                return null;
            }

            /// <summary>
            /// Returns the first non-null match from the name scope of any parentValues entry that
            /// is a BindableObject; entries without a scope are skipped, and null means no match.
            /// </summary>
            private object FindByName(string name)
            {
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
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
