/*
 * Builds, in code, the visual tree for one cell of the question list and returns it as a ViewCell.
 * LoadDataTemplate assembles an optional section header above a framed item. The item's left side
 * holds a not-applicable toggle, a narrow coloured bar and the question text, and its right side
 * holds a row of action icons. Styles and converters come from FindResource and the list view from
 * FindReference; both walk parentValues in order and throw when nothing matches. Item bindings
 * resolve against each cell's own binding context, while command bindings reach past it to the
 * named list view's binding context.
 */
using System;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages {
    public partial class QuestionPage : BasePage<Questionnaire.Core.ViewModels.QuestionViewModel> {
        private sealed partial class QuestionItemTemplate {
            internal object LoadDataTemplate() {
                // The label goes in column 0, the Star column of sectionHeaderGrid. The two Auto
                // columns added below get no children, so they take no width.
                Label sectionHeaderLabel = new Label { Style = (Style)FindResource("HeaderLabelStyle"), BackgroundColor = Color.Transparent, Padding = new Thickness(0, 3, 0, 0) };
                Grid.SetColumn(sectionHeaderLabel, 0);
                sectionHeaderLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));

                Grid sectionHeaderGrid = new Grid { Style = (Style)FindResource("QuestionHeaderStyle") };
                // The whole header is hidden unless the item's DisplaySectionHeader is true. Its
                // background colour is derived from SectionNA through the converter.
                sectionHeaderGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
                sectionHeaderGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SectionNA", converter: (IValueConverter)FindResource("SectionNABGColorConverter")));
                sectionHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                sectionHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                sectionHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                sectionHeaderGrid.Children.Add(sectionHeaderLabel);

                // VerticalOptions Start keeps the icon at the top of its row when the question
                // text beside it runs taller.
                ImageButton notApplicableButton = new ImageButton { Style = (Style)FindResource("ButtonIcon28Style"), VerticalOptions = LayoutOptions.Start };
                Grid.SetRow(notApplicableButton, 0);
                Grid.SetColumn(notApplicableButton, 0);
                notApplicableButton.SetBinding(ImageButton.SourceProperty, new Binding("NotApplicable", converter: (IValueConverter)FindResource("NAImageConverter")));
                // The command is not taken from the item. The binding uses the element named
                // MainListView as its source and follows that element's BindingContext, so one
                // ChangeNACommand handles taps from every cell. The "." parameter on the next line
                // passes the tapped item itself to that command.
                notApplicableButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ChangeNACommand", source: FindReference("MainListView")));
                notApplicableButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                StackLayout questionBar = new StackLayout();
                Grid.SetRow(questionBar, 0);
                Grid.SetColumn(questionBar, 1);
                questionBar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("QuestionBarBackground"));

                Label questionLabel = new Label { Style = (Style)FindResource("LabelWithThemeStyle") };
                Grid.SetRow(questionLabel, 0);
                Grid.SetColumn(questionLabel, 2);
                questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));

                // With column widths Auto, 8 and Star, the NA button in column 0 takes only its
                // own width. The questionBar in column 1 becomes a fixed 8-unit strip coloured by
                // QuestionBarBackground, and the label in column 2 gets whatever width is left.
                // All three children sit in row 0.
                Grid questionGrid = new Grid { Padding = new Thickness(0), Margin = new Thickness(0) };
                Grid.SetColumn(questionGrid, 0);
                questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                questionGrid.Children.Add(notApplicableButton);
                questionGrid.Children.Add(questionBar);
                questionGrid.Children.Add(questionLabel);

                // This icon is shown only for Mandatory items, and its image changes with
                // Incomplete through the converter. It has no command binding, unlike the icons
                // after it.
                ImageButton requiredButton = new ImageButton { Style = (Style)FindResource("ButtonIconStyle") };
                Grid.SetColumn(requiredButton, 0);
                requiredButton.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
                requiredButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mandatory"));

                ImageButton failedReasonButton = new ImageButton { Style = (Style)FindResource("ButtonIconStyle") };
                Grid.SetColumn(failedReasonButton, 1);
                failedReasonButton.SetBinding(ImageButton.SourceProperty, new Binding("FailedImageFile"));
                // Same pattern as the NA button: the command lives on the list view's binding
                // context and receives the item as its parameter. The notes, image and quick-photo
                // buttons below repeat it with their own commands.
                failedReasonButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoFailedReasonCommand", source: FindReference("MainListView")));
                failedReasonButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                ImageButton notesButton = new ImageButton { Style = (Style)FindResource("ButtonIconStyle") };
                Grid.SetColumn(notesButton, 2);
                notesButton.SetBinding(ImageButton.SourceProperty, new Binding("NoteImageFile"));
                notesButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoNotesCommand", source: FindReference("MainListView")));
                notesButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                ImageButton imageButton = new ImageButton { Style = (Style)FindResource("ButtonIconStyle") };
                Grid.SetColumn(imageButton, 3);
                imageButton.SetBinding(ImageButton.SourceProperty, new Binding("CameraImageFile"));
                imageButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoImageCommand", source: FindReference("MainListView")));
                imageButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                // Unlike the three icons before it, this one has a fixed image file rather than a
                // per-item bound Source.
                ImageButton quickPhotoButton = new ImageButton { Style = (Style)FindResource("ButtonIconStyle"), Source = ImageSource.FromFile("cameraflash.png") };
                Grid.SetColumn(quickPhotoButton, 4);
                quickPhotoButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.QuickPhotoCommand", source: FindReference("MainListView")));
                quickPhotoButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                // There are five Auto columns, one for each icon placed in columns 0 to 4 in the
                // order they were created. The single row is a fixed 26 units high, so icon height
                // does not follow the question text.
                Grid actionGrid = new Grid { Padding = new Thickness(0), Margin = new Thickness(0) };
                Grid.SetColumn(actionGrid, 1);
                actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                actionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });
                actionGrid.Children.Add(requiredButton);
                actionGrid.Children.Add(failedReasonButton);
                actionGrid.Children.Add(notesButton);
                actionGrid.Children.Add(imageButton);
                actionGrid.Children.Add(quickPhotoButton);

                // The actionGrid in Auto column 1 sizes to its icons, and the questionGrid in Star
                // column 0 takes the remaining width. Both children are placed in row 0.
                Grid itemGrid = new Grid { Margin = new Thickness(0), Padding = new Thickness(0) };
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                itemGrid.Children.Add(questionGrid);
                itemGrid.Children.Add(actionGrid);

                StackLayout itemLayout = new StackLayout { Margin = new Thickness(0), Padding = new Thickness(0), BackgroundColor = Color.White };
                itemLayout.Children.Add(itemGrid);

                // The frame's padding comes from FrameBorderWidth and its background from
                // FrameBorderColor. Around the white itemLayout inside, that padding band shows
                // the frame colour, so it looks like a border whose width and colour are set per
                // item.
                Frame itemFrame = new Frame { Style = (Style)FindResource("ItemFrameStyle") };
                itemFrame.SetBinding(Layout.PaddingProperty, new Binding("FrameBorderWidth"));
                itemFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameBorderColor"));
                // ShowSection hides only the framed item. The section header above it is
                // controlled separately by DisplaySectionHeader, so a header can stay visible
                // while its item is hidden.
                itemFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSection"));
                itemFrame.Content = itemLayout;

                StackLayout cellLayout = new StackLayout { VerticalOptions = LayoutOptions.Fill, Padding = new Thickness(0) };
                cellLayout.Children.Add(sectionHeaderGrid);
                cellLayout.Children.Add(itemFrame);

                Grid cellGrid = new Grid { Style = (Style)FindResource("CellGridStyle"), BackgroundColor = Color.White };
                cellGrid.Children.Add(cellLayout);

                // Every call creates new controls, so each cell gets its own tree. Only the
                // looked-up styles, converters and list view are shared between cells.
                return new ViewCell { View = cellGrid };
            }

            /// <summary>
            /// Returns the first match, so an element earlier in parentValues overrides the same
            /// key defined further out. Values that are not VisualElements, or that have no
            /// Resources, are skipped.
            /// </summary>
            object FindResource(string key) {
                foreach (object value in parentValues) {
                    if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object resource))
                        return resource;
                }
                // This is the application-wide dictionary, consulted only after every element in
                // parentValues has been tried.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object applicationResource))
                    return applicationResource;
                // Throwing instead of returning null makes a misspelled key fail while the
                // template is being built, rather than leaving a control silently unstyled.
                throw new InvalidOperationException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Looks up name in each Element's name scope in parentValues order and returns the
            /// first non-null result. Values that are not Elements are skipped.
            /// </summary>
            object FindReference(string name) {
                foreach (object value in parentValues) {
                    if (value is Element element) {
                        object found = element.FindByName<object>(name);
                        if (found != null)
                            return found;
                    }
                }
                // Reached when no element resolves the name. Every command binding above depends
                // on MainListView being found here.
                throw new InvalidOperationException($"Can not find the object referenced by `{name}`");
            }
        }
    }
}
