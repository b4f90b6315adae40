/*
 * Builds in code the ViewCell used as the item template for the page's question list. Each cell
 * has a section header row and a framed question row below it. The header row holds a tappable
 * title, a section N/A toggle and an edit button. The question row holds an N/A toggle, the
 * question text, a grid button and a required-state icon. Styles and converters are looked up by
 * key through FindResource, which searches parentValues before falling back to application
 * resources, and every command binds to the BindingContext of the list view returned by
 * FindListView.
 */
using Questionnaire.Core.Pages;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages {
    public partial class QuestionInteractivePage : global::Questionnaire.Core.Pages.BasePage<global::Questionnaire.Core.ViewModels.QuestionInteractiveViewModel> {

        private sealed partial class GridQuestionItemTemplateLoader {

            internal object LoadDataTemplate() {
                // The list view is looked up once and reused as the source of every command
                // binding below. Bindings without a source resolve against the row's own item
                // instead.
                object listView = FindListView();

                var cell = new ViewCell();

                var cellGrid = new Grid {
                    Style = (Style)FindResource("CellGridStyle"),
                    BackgroundColor = Color.White
                };

                var content = new StackLayout {
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0)
                };

                // Section header
                var headerGrid = new Grid {
                    Style = (Style)FindResource("QuestionHeaderStyle")
                };
                // The header shows only on rows whose item sets DisplaySectionHeader, so this one
                // template serves both the first row of a section and the rows after it.
                headerGrid.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
                headerGrid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("SectionNA", converter: (IValueConverter)FindResource("SectionNABGColorConverter")));
                // The title column stretches, and the two icon columns to its right take only
                // their natural width.
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var headerLabel = new Label();
                Grid.SetColumn(headerLabel, 0);
                headerLabel.SetBinding(Label.TextProperty, "SectionHeader");
                headerLabel.Style = (Style)FindResource("HeaderLabelStyle");
                headerLabel.BackgroundColor = Color.Transparent;
                headerLabel.Padding = new Thickness(0, 3, 0, 0);
                var headerTap = new TapGestureRecognizer();
                // The path "BindingContext.X" with the list view as source reaches the list's
                // binding context rather than the row item. The parameter "." then passes the
                // tapped row's item to that command, and the same pairing is used for every button
                // below.
                headerTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.SectionLabelCommand", source: listView));
                headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                headerLabel.GestureRecognizers.Add(headerTap);
                headerGrid.Children.Add(headerLabel);

                var sectionNaButton = new ImageButton();
                Grid.SetColumn(sectionNaButton, 1);
                sectionNaButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("SectionNA", converter: (IValueConverter)FindResource("NAImageConverter")));
                sectionNaButton.Style = (Style)FindResource("ButtonIconStyle");
                sectionNaButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.ChangeSectionNACommand", source: listView));
                sectionNaButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                headerGrid.Children.Add(sectionNaButton);

                var editSectionButton = new ImageButton();
                Grid.SetColumn(editSectionButton, 2);
                // The edit icon is a fixed file, unlike the section N/A icon, whose image is
                // chosen from SectionNA by a converter.
                editSectionButton.Source = ImageSource.FromFile("edit.png");
                editSectionButton.Style = (Style)FindResource("ButtonIconStyle");
                editSectionButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.EditSectionCommand", source: listView));
                editSectionButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                headerGrid.Children.Add(editSectionButton);

                content.Children.Add(headerGrid);

                // Question item
                var itemFrame = new Frame {
                    Style = (Style)FindResource("ItemFrameStyle")
                };
                // The frame's padding and background are bound together. Because itemStack inside
                // it is white, the padding shows the frame background as a border FrameBorderWidth
                // wide in FrameBorderColor.
                itemFrame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
                itemFrame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");
                // Hiding the question row through ShowSection leaves the header row alone, since
                // the header has its own visibility binding.
                itemFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowSection");

                var itemStack = new StackLayout {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.White
                };

                var itemGrid = new Grid {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0)
                };
                // itemGrid defines two columns and two rows, but only questionGrid is added to it,
                // placed in column 0, row 0.
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var questionGrid = new Grid {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                Grid.SetColumn(questionGrid, 0);
                // Three rows are defined here, yet every child below is set to row 0.
                questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // The fixed 8-unit column is a spacer between the N/A button in column 0 and the
                // question text in column 2. Columns 3 and 4 size to the grid and required icons.
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var naButton = new ImageButton();
                Grid.SetRow(naButton, 0);
                Grid.SetColumn(naButton, 0);
                naButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("NotApplicable", converter: (IValueConverter)FindResource("NAImageConverter")));
                naButton.Style = (Style)FindResource("ButtonIcon28Style");
                naButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.ChangeNACommand", source: listView));
                naButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                // Start keeps the N/A icon at the top when the question text wraps and the row
                // grows taller.
                naButton.VerticalOptions = LayoutOptions.Start;
                questionGrid.Children.Add(naButton);

                var questionLabel = new Label();
                Grid.SetRow(questionLabel, 0);
                Grid.SetColumn(questionLabel, 2);
                questionLabel.SetBinding(Label.TextProperty, "Question");
                questionLabel.Style = (Style)FindResource("LabelWithThemeStyle");
                questionGrid.Children.Add(questionLabel);

                var gridButton = new ImageButton();
                Grid.SetRow(gridButton, 0);
                Grid.SetColumn(gridButton, 3);
                // Unlike the N/A icons, this image takes the item's CanvasImageFile value
                // directly, with no converter.
                gridButton.SetBinding(ImageButton.SourceProperty, "CanvasImageFile");
                gridButton.Style = (Style)FindResource("ButtonIconStyle");
                gridButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.GotoGridCommand", source: listView));
                gridButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                questionGrid.Children.Add(gridButton);

                var requiredButton = new ImageButton();
                Grid.SetRow(requiredButton, 0);
                Grid.SetColumn(requiredButton, 4);
                requiredButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
                requiredButton.Style = (Style)FindResource("ButtonIconStyle");
                // The required icon appears only for Mandatory questions, and its image comes from
                // Incomplete through a converter. No command is bound, so it serves as an
                // indicator only.
                requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");
                questionGrid.Children.Add(requiredButton);

                itemGrid.Children.Add(questionGrid);
                itemStack.Children.Add(itemGrid);
                itemFrame.Content = itemStack;
                content.Children.Add(itemFrame);
                cellGrid.Children.Add(content);
                // The cell is returned typed as object. Its binding context is the item of
                // whatever row the list applies the template to.
                cell.View = cellGrid;
                return cell;
            }

            private object FindListView() {
                // The first QuestionInteractivePage in parentValues supplies MainListView. If
                // there is none, null is returned and the command bindings are built with a null
                // source.
                var page = parentValues.OfType<QuestionInteractivePage>().FirstOrDefault();
                return page?.MainListView;
            }

            private object FindResource(string key) {
                // The elements are checked in parentValues order, and the first one whose
                // Resources holds the key wins. An element-level style therefore overrides an
                // application-level one with the same key.
                foreach (var element in parentValues.OfType<VisualElement>()) {
                    if (element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                // This fallback is reached only when no VisualElement in parentValues defines the
                // key.
                return Application.Current.Resources[key];
            }
        }
    }
}
