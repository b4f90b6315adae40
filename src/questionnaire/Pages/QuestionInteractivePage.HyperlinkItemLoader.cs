/*
 * Builds, in code, the list cell for a hyperlink question: a ViewCell with a section header row
 * and, below it, a framed row holding the question text and a link. LoadDataTemplate assembles the
 * visual tree from the outside in and returns the cell. FindResource and FindReference resolve
 * styles, converters and named elements by walking the loader's parentValues sequence. The header
 * controls bind their commands to the BindingContext of the element named MainListView and pass
 * the row's own item as the parameter, so a tap reaches the list's view model along with the row
 * it came from.
 */
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Questionnaire.Core.Pages
{
    /// <summary>
    /// A Page to display Interactive Questionnaire
    /// </summary>
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
        private sealed partial class HyperlinkItemTemplateLoader
        {
            /// <summary>
            /// Each call builds a new ViewCell and keeps no reference to it, so the loader can be
            /// called once for every row that needs a cell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var cellGrid = new Grid();
                // If no resource matches the key, FindResource returns null and this cast yields a
                // null Style without throwing; the same holds for the converter casts below.
                cellGrid.Style = (Style)FindResource("CellGridStyle");
                cellGrid.BackgroundColor = Color.White;

                var cellStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0)
                };

                var headerGrid = new Grid();
                headerGrid.Style = (Style)FindResource("QuestionHeaderStyle");
                headerGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
                // SectionNA drives two things: the background tint here and, through
                // NAImageConverter, the icon of the NA button in column 1.
                headerGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SectionNA", converter: (IValueConverter)FindResource("SectionNABGColorConverter")));
                // Column 0 takes the remaining width for the header text, and the NA and edit
                // buttons in columns 1 and 2 size to their content.
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

                var headerLabel = new Label();
                Grid.SetColumn(headerLabel, 0);
                headerLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
                headerLabel.Style = (Style)FindResource("HeaderLabelStyle");
                headerLabel.BackgroundColor = Color.Transparent;
                headerLabel.Padding = new Thickness(0, 3, 0, 0);

                var headerTap = new TapGestureRecognizer();
                // The source is the list view, not the row, so the path
                // BindingContext.SectionLabelCommand reaches the list's context rather than the
                // row item that the cell inherits.
                headerTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SectionLabelCommand", source: FindReference("MainListView")));
                // The "." path passes the whole row item, which tells the shared command which
                // section was tapped.
                headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                headerLabel.GestureRecognizers.Add(headerTap);
                headerGrid.Children.Add(headerLabel);

                var naButton = new ImageButton();
                Grid.SetColumn(naButton, 1);
                naButton.SetBinding(ImageButton.SourceProperty, new Binding("SectionNA", converter: (IValueConverter)FindResource("NAImageConverter")));
                naButton.Style = (Style)FindResource("ButtonIconStyle");
                naButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ChangeSectionNACommand", source: FindReference("MainListView")));
                naButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                headerGrid.Children.Add(naButton);

                var editButton = new ImageButton();
                Grid.SetColumn(editButton, 2);
                // The edit icon is fixed for every row; only its command is bound.
                editButton.Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("edit.png");
                editButton.Style = (Style)FindResource("ButtonIconStyle");
                editButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.EditSectionCommand", source: FindReference("MainListView")));
                editButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                headerGrid.Children.Add(editButton);

                cellStack.Children.Add(headerGrid);

                var itemFrame = new Frame();
                itemFrame.Style = (Style)FindResource("ItemFrameStyle");
                // The frame's visibility comes from ShowSection, which is separate from the
                // header's DisplaySectionHeader, so a row can show either part on its own.
                itemFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSection"));

                var itemStack = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.White
                };

                var itemGrid = new Grid
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                Grid.SetColumn(itemGrid, 0);
                // Columns 0 and 1 hold nothing in this template, so the question content in column
                // 2 starts after a fixed 30 + 8 = 38 units of space.
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30") });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("8") });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });

                var questionStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetColumn(questionStack, 2);

                var questionLabel = new Label();
                questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));
                questionLabel.Style = (Style)FindResource("LabelWithThemeStyle");
                questionStack.Children.Add(questionLabel);

                var valueLink = new HyperlinkLabel();
                // The same TextValue feeds two converters: one gives the visible link text and the
                // other gives the URL the link opens.
                valueLink.SetBinding(Label.TextProperty, new Binding("TextValue", converter: (IValueConverter)FindResource("HyperlinkDisplayTextConverter")));
                valueLink.SetBinding(HyperlinkLabel.UrlProperty, new Binding("TextValue", converter: (IValueConverter)FindResource("HyperlinkUrlConverter")));
                valueLink.HorizontalOptions = LayoutOptions.StartAndExpand;
                questionStack.Children.Add(valueLink);

                itemGrid.Children.Add(questionStack);
                itemStack.Children.Add(itemGrid);
                itemFrame.Content = itemStack;
                cellStack.Children.Add(itemFrame);
                cellGrid.Children.Add(cellStack);
                cell.View = cellGrid;
                return cell;
            }

            private object FindResource(string key)
            {
                // The first VisualElement whose own Resources contain the key wins, so entries
                // earlier in parentValues take precedence, and entries that are not VisualElements
                // are skipped.
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                // The lookup falls back to application-level resources, and the null-conditional
                // operator handles the case where Application.Current is null.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                return null;
            }

            private object FindReference(string name)
            {
                foreach (var parent in parentValues)
                {
                    // Entries with no name scope, or whose scope has no element with this name,
                    // are skipped, because the pattern `is object found` rejects a null result.
                    if (parent is BindableObject bindable && NameScope.GetNameScope(bindable)?.FindByName(name) is object found)
                        return found;
                }
                // Callers receive null when no scope knows the name, and that null becomes the
                // binding source.
                return null;
            }
        }
    }
}
