/*
 * Builds in code the list cell for a question whose answer is a floating-point value.
 * LoadDataTemplate nests a section header row and a framed question area inside one grid. The
 * question area holds a read-only value with its unit, an optional confirm choice group and a row
 * of action icons. Display properties bind to the row's item, while every command binds through
 * the BindingContext of the list view named "MainListView", with the row item as parameter.
 * Resource resolves each style and converter key, trying the root's resources first and then the
 * application's.
 */
using System.Collections.Generic;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages {
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel> {

        private sealed partial class FloatAnswerItemTemplateLoader {

            /// <summary>
            /// Each call builds a new, separate control tree and returns it as a ViewCell typed as
            /// object. The nesting is cellGrid, then cellLayout, then the header grid and the item
            /// frame; the frame holds frameLayout, then mainGrid, then questionGrid beside
            /// buttonsGrid.
            /// </summary>
            internal object LoadDataTemplate() {
                // The cell's own BindingContext is the row item, so every command binding below
                // names this list view as its Source and reads "BindingContext.<Command>" from it.
                // CommandParameter "." then hands the row item itself to that command.
                var listView = root.FindByName("MainListView");

                var cell = new ViewCell();

                var cellGrid = new Grid {
                    Style = (Style)Resource("CellGridStyle"),
                    BackgroundColor = Color.White
                };

                var cellLayout = new StackLayout {
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0)
                };

                // Section header
                var headerGrid = new Grid {
                    Style = (Style)Resource("QuestionHeaderStyle")
                };
                // The header row shows only when the item's DisplaySectionHeader is true. Its
                // background colour comes from SectionNA through a converter.
                headerGrid.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
                headerGrid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("SectionNA", converter: (IValueConverter)Resource("SectionNABGColorConverter")));
                // One star column followed by two auto columns: the section label takes whatever
                // width is left, and the two icons keep their natural size at the right edge.
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var sectionLabel = new Label();
                Grid.SetColumn(sectionLabel, 0);
                sectionLabel.SetBinding(Label.TextProperty, "SectionHeader");
                sectionLabel.Style = (Style)Resource("HeaderLabelStyle");
                sectionLabel.BackgroundColor = Color.Transparent;
                sectionLabel.Padding = new Thickness(0, 3, 0, 0);
                var sectionTap = new TapGestureRecognizer();
                sectionTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.SectionLabelCommand", source: listView));
                // The "." path binds to the cell's BindingContext as a whole, so the tapped row's
                // item becomes the parameter of SectionLabelCommand.
                sectionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                sectionLabel.GestureRecognizers.Add(sectionTap);
                headerGrid.Children.Add(sectionLabel);

                var sectionNAButton = new ImageButton();
                Grid.SetColumn(sectionNAButton, 1);
                // The same NAImageConverter drives the header background colour's source value
                // SectionNA here and the question-level NotApplicable icon further down.
                sectionNAButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("SectionNA", converter: (IValueConverter)Resource("NAImageConverter")));
                sectionNAButton.Style = (Style)Resource("ButtonIconStyle");
                sectionNAButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.ChangeSectionNACommand", source: listView));
                sectionNAButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                headerGrid.Children.Add(sectionNAButton);

                var editSectionButton = new ImageButton();
                Grid.SetColumn(editSectionButton, 2);
                // This icon is fixed rather than bound. ImageSourceConverter turns the file name
                // into an ImageSource the same way a XAML attribute string would be converted.
                editSectionButton.Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("edit.png");
                editSectionButton.Style = (Style)Resource("ButtonIconStyle");
                editSectionButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.EditSectionCommand", source: listView));
                editSectionButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                headerGrid.Children.Add(editSectionButton);

                cellLayout.Children.Add(headerGrid);

                // Question frame
                var itemFrame = new Frame {
                    Style = (Style)Resource("ItemFrameStyle")
                };
                // The frame's padding and background come from the item, and the inner frameLayout
                // has a white background. The padding strip around it therefore shows
                // FrameBorderColor as a border whose thickness is FrameBorderWidth.
                itemFrame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
                itemFrame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");
                // ShowSection hides only the question frame; the header above stays governed by
                // DisplaySectionHeader alone.
                itemFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowSection");

                var frameLayout = new StackLayout {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.White
                };

                var mainGrid = new Grid {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0)
                };
                // The star column holds the question area and the auto column holds the action
                // icons at their natural width.
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Question area
                var questionGrid = new Grid {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                Grid.SetColumn(questionGrid, 0);
                // Three rows hold, in order, the question line, the float value line and the
                // confirm group. The three columns are the not-applicable icon, an 8-unit coloured
                // bar and the question text.
                questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                questionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
                questionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var notApplicableButton = new ImageButton();
                Grid.SetRow(notApplicableButton, 0);
                Grid.SetColumn(notApplicableButton, 0);
                notApplicableButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("NotApplicable", converter: (IValueConverter)Resource("NAImageConverter")));
                notApplicableButton.Style = (Style)Resource("ButtonIcon28Style");
                notApplicableButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.ChangeNACommand", source: listView));
                notApplicableButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                // Starting at the top keeps the icon level with the first line of a question that
                // wraps onto several lines.
                notApplicableButton.VerticalOptions = LayoutOptions.Start;
                questionGrid.Children.Add(notApplicableButton);

                var questionBar = new StackLayout();
                Grid.SetRow(questionBar, 0);
                Grid.SetColumn(questionBar, 1);
                // The bar is an empty layout; only its background, taken from
                // QuestionBarBackground, makes it visible in the 8-unit column.
                questionBar.SetBinding(VisualElement.BackgroundColorProperty, "QuestionBarBackground");
                questionGrid.Children.Add(questionBar);

                var questionLabel = new Label();
                Grid.SetRow(questionLabel, 0);
                Grid.SetColumn(questionLabel, 2);
                questionLabel.SetBinding(Label.TextProperty, "Question");
                questionLabel.Style = (Style)Resource("LabelWithThemeStyle");
                var questionTap = new TapGestureRecognizer();
                // A tap on the question text both raises the root's TapGestureRecognizer_Tapped
                // handler and executes QuestionLabelCommand with the row item.
                questionTap.Tapped += root.TapGestureRecognizer_Tapped;
                questionTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.QuestionLabelCommand", source: listView));
                questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                questionLabel.GestureRecognizers.Add(questionTap);
                questionGrid.Children.Add(questionLabel);

                var floatAnswerLayout = new StackLayout {
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(floatAnswerLayout, 1);
                Grid.SetColumn(floatAnswerLayout, 2);
                // ShowFloatAnswer is bound on this layout and again on each of its two labels, so
                // all three hide together.
                floatAnswerLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowFloatAnswer");

                var floatValueLabel = new Label();
                // The value is shown only as text from FloatValueReadOnly; this template offers no
                // entry for editing it.
                floatValueLabel.SetBinding(Label.TextProperty, "FloatValueReadOnly");
                floatValueLabel.Style = (Style)Resource("LabelWithThemeStyle");
                floatValueLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowFloatAnswer");
                floatAnswerLayout.Children.Add(floatValueLabel);

                var unitLabel = new Label();
                unitLabel.SetBinding(Label.TextProperty, "UnitOfMeasure");
                unitLabel.Style = (Style)Resource("LabelWithThemeStyle");
                unitLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowFloatAnswer");
                floatAnswerLayout.Children.Add(unitLabel);

                questionGrid.Children.Add(floatAnswerLayout);

                var confirmLayout = new StackLayout();
                Grid.SetRow(confirmLayout, 2);
                Grid.SetColumn(confirmLayout, 0);
                // Spanning all three columns places the confirm group under the icon, the bar and
                // the text, using the full width of the question area.
                Grid.SetColumnSpan(confirmLayout, 3);
                // The group is shown only while the item's ConfirmDefAnswer is true.
                confirmLayout.SetBinding(VisualElement.IsVisibleProperty, "ConfirmDefAnswer");

                var confirmButtonGroup = new BindableButtonGroup();
                confirmButtonGroup.SetBinding(BindableButtonGroup.RadioOrientationProperty, "RadioOrientation");
                confirmButtonGroup.MinimumWidth = 140;
                // Apart from the bound orientation, items and index, the group's delimited
                // unanswered-items value and all of its colours are fixed here rather than taken
                // from resources.
                confirmButtonGroup.SetValue(BindableButtonGroup.UnansweredItemsDelimitedProperty, "0");
                confirmButtonGroup.SetValue(BindableButtonGroup.UnansweredSelectedBackgroundColorProperty, Color.FromRgb(255, 223, 117));
                confirmButtonGroup.SetValue(BindableButtonGroup.SelectedBackgroundColorProperty, Color.FromRgb(184, 224, 180));
                confirmButtonGroup.SetValue(BindableButtonGroup.UnselectedBackgroundColorProperty, Color.Silver);
                confirmButtonGroup.SetValue(BindableButtonGroup.SelectedLabelColorProperty, Color.Black);
                confirmButtonGroup.SetValue(BindableButtonGroup.UnselectedLabelColorProperty, Color.Black);
                // TwoWay lets a choice picked in the group write its index back to
                // ConfirmAnswerSelIndex on the item. A change to that property on the item also
                // moves the selection shown.
                confirmButtonGroup.SetBinding(BindableButtonGroup.SelectedIndexProperty,
                    new Binding("ConfirmAnswerSelIndex", BindingMode.TwoWay));
                confirmButtonGroup.VerticalOptions = LayoutOptions.Start;
                // ItemsSource is bound last, after the colours and the selected-index binding are
                // in place.
                confirmButtonGroup.SetBinding(BindableButtonGroup.ItemsSourceProperty, "ConfirmChoices");
                confirmLayout.Children.Add(confirmButtonGroup);

                questionGrid.Children.Add(confirmLayout);

                mainGrid.Children.Add(questionGrid);

                // Action icons
                var buttonsGrid = new Grid {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                Grid.SetColumn(buttonsGrid, 1);
                buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // A single row fixed at 26 units tall holds five auto-width columns. From left to
                // right they are the required, failed, note, camera and quick-photo icons.
                buttonsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });

                var requiredButton = new ImageButton();
                Grid.SetColumn(requiredButton, 0);
                requiredButton.SetBinding(ImageButton.SourceProperty,
                    new Binding("Incomplete", converter: (IValueConverter)Resource("RequiredControlIconConverter")));
                requiredButton.Style = (Style)Resource("ButtonIconStyle");
                requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");
                buttonsGrid.Children.Add(requiredButton);

                var failedButton = new ImageButton();
                Grid.SetColumn(failedButton, 1);
                // The failed, note and camera icons take their image file names straight from the
                // item. Each opens its own command with the row item as parameter.
                failedButton.SetBinding(ImageButton.SourceProperty, "FailedImageFile");
                failedButton.Style = (Style)Resource("ButtonIconStyle");
                failedButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.GotoFailedReasonCommand", source: listView));
                failedButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                buttonsGrid.Children.Add(failedButton);

                var noteButton = new ImageButton();
                Grid.SetColumn(noteButton, 2);
                noteButton.SetBinding(ImageButton.SourceProperty, "NoteImageFile");
                noteButton.Style = (Style)Resource("ButtonIconStyle");
                noteButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.GotoNotesCommand", source: listView));
                noteButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                buttonsGrid.Children.Add(noteButton);

                var cameraButton = new ImageButton();
                Grid.SetColumn(cameraButton, 3);
                cameraButton.SetBinding(ImageButton.SourceProperty, "CameraImageFile");
                cameraButton.Style = (Style)Resource("ButtonIconStyle");
                cameraButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.GotoImageCommand", source: listView));
                cameraButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                buttonsGrid.Children.Add(cameraButton);

                var quickPhotoButton = new ImageButton();
                Grid.SetColumn(quickPhotoButton, 4);
                // Like the edit icon in the header, the quick-photo icon uses a fixed image rather
                // than a bound one.
                quickPhotoButton.Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("cameraflash.png");
                quickPhotoButton.Style = (Style)Resource("ButtonIconStyle");
                quickPhotoButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.QuickPhotoCommand", source: listView));
                quickPhotoButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                buttonsGrid.Children.Add(quickPhotoButton);

                mainGrid.Children.Add(buttonsGrid);

                // The tree is linked from the inside out, and the outer cellGrid becomes the
                // cell's view.
                frameLayout.Children.Add(mainGrid);
                itemFrame.Content = frameLayout;
                cellLayout.Children.Add(itemFrame);
                cellGrid.Children.Add(cellLayout);
                cell.View = cellGrid;
                return cell;
            }

            /// <summary>
            /// Resource looks a key up in the root's Resources first and then in
            /// Application.Current.Resources. When both define a key, the root's value wins. For
            /// example, if "ButtonIconStyle" is only in the application resources, the second
            /// lookup returns it. A key found in neither throws KeyNotFoundException, which aborts
            /// LoadDataTemplate before any cell is returned. The caller's cast to Style,
            /// IValueConverter and so on throws InvalidCastException if the stored value has
            /// another type.
            /// </summary>
            private object Resource(string key) {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                // The null check on Application.Current lets the lookup fall through to the
                // exception instead of failing on a null reference when no application object
                // exists.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
