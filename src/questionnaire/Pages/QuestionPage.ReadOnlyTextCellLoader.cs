/*
 * Builds, in code, the visual row for one question entry: a section header strip stacked above a
 * framed line showing the question text and its recorded value. Each element binds to a property
 * path on the row's binding context, so the same tree serves every item. Visibility of the header
 * and of the question line is driven by separate properties, so a row can show either, both or
 * neither. Converters are resolved by FindResource, which searches the parent elements' resources
 * before the application's.
 */
namespace Questionnaire.Core.Pages
{
    using Plugin.Media;
    using Plugin.Media.Abstractions;
    using Questionnaire.Core;
    using Questionnaire.Core.Pages;
    using Questionnaire.Core.ViewModels;
    using Questionnaire.Extensions;
    using SkiaSharp;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        private sealed partial class QuestionCellTemplate
        {
            /// <summary>
            /// Creates a fresh element tree on every call, so no controls are shared between cells;
            /// the result is typed as object.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Only the first, star-width column receives a child, the header label at column 0
                // and row 0, so the two Auto columns collapse to zero width while empty.
                var sectionHeaderGrid = new Grid
                {
                    Style = (Style)LoadStyle("QuestionHeaderStyle"),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Auto},
                        new ColumnDefinition { Width = GridLength.Auto}
                    },
                    Children =
                    {
                        {
                            new Label
                            {
                                Style = (Style)LoadStyle("HeaderLabelStyle"),
                                BackgroundColor = Color.Transparent,
                                Padding = new Thickness(0,3,0,0),
                            }
                            .BindText("SectionHeader"),
                            0, 0
                        }
                    }
                };
                // The header is shown only on rows whose DisplaySectionHeader is true.
                sectionHeaderGrid.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
                // The background color comes from SectionNA through the converter found by key; if
                // no resource has that key, the null result becomes a null converter and the
                // binding is set without conversion.
                sectionHeaderGrid.SetBinding(VisualElement.BackgroundColorProperty, "SectionNA", converter: (IValueConverter)FindResource("SectionNABGColorConverter"));

                // The whole question line sits inside this frame, which is hidden independently of
                // the header above it.
                var itemFrame = new Frame
                {
                    Style = (Style)LoadStyle("ItemFrameStyle"),
                    Content = new StackLayout
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),
                        BackgroundColor = Color.White,
                        Children =
                        {
                            new Grid
                            {
                                // The content is placed in the third column, so the two fixed
                                // columns of 30 and 8 units indent the question text by 38 units
                                // from the frame's left edge.
                                Padding = new Thickness(0),
                                Margin = new Thickness(0),
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) },
                                    new ColumnDefinition { Width = new GridLength(8, GridUnitType.Absolute) },
                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                },
                                Children =
                                {
                                    {
                                        new StackLayout
                                        {
                                            // The question and its value sit side by side, with
                                            // the value pushed 15 units right of the question
                                            // label.
                                            Orientation = StackOrientation.Horizontal,
                                            Children =
                                            {
                                                new Label
                                                {
                                                    Style = (Style)LoadStyle("LabelWithThemeStyle")
                                                }
                                                .BindText("Question"),
                                                new Label
                                                {
                                                    Style = (Style)LoadStyle("LabelWithThemeStyle"),
                                                    Margin = new Thickness(15,0,0,0),
                                                }
                                                .BindText("TextValue")
                                            }
                                        },
                                        2, 0
                                    }
                                }
                            }
                        }
                    },
                };
                // The frame is visible only while ShowSection is true.
                itemFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowSection");

                return new ViewCell
                {
                    View = new Grid
                    {
                        Style = (Style)LoadStyle("CellGridStyle"),
                        BackgroundColor = Color.White,
                        Children =
                        {
                            new StackLayout()
                            {
                                // The header grid is added before the frame, so the header always
                                // renders above the question line within the same cell.
                                VerticalOptions = LayoutOptions.Fill,
                                Padding = new Thickness(0),
                                Children =
                                {
                                    sectionHeaderGrid,
                                    itemFrame
                                }
                            }
                        }
                    }
                };
            }

            /// <summary>
            /// Returns the first value stored under the key, or null when no resource dictionary in
            /// reach holds it.
            /// </summary>
            private object FindResource(string key)
            {
                // The parents are checked in the order parentValues yields them, so an earlier
                // parent's entry shadows a later one with the same key.
                foreach (var parent in parentValues)
                {
                    // Entries that are not VisualElements, or that have no resource dictionary,
                    // are skipped rather than failing the lookup.
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }

                // Application resources are the fallback, consulted only when no parent supplied
                // the key and only if an application instance exists.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                {
                    return applicationValue;
                }

                return null;
            }
        }
    }
}
