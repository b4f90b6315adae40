/*
 * Builds, in code, the cell that shows one questionnaire item in the page's list. LoadDataTemplate
 * finds the hosting page and its "MainListView" among parentValues, then assembles a section
 * header and a bordered question row into a ViewCell. Display data binds to the item, while every
 * command binds to the list view's BindingContext and is handed the item as its parameter.
 * CreateCommandButton and ListViewBinding share that command wiring, and FindResource resolves
 * styles and converters by searching parentValues before falling back to the application's
 * resources.
 */
using System.Linq;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Questionnaire.Core.ViewModels;
using Syncfusion.XForms.ComboBox;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
        private sealed partial class QuestionItemTemplate
        {
            /// <summary>
            /// Builds one fresh cell tree each time it is called and returns it as object, the
            /// ViewCell whose bound properties come from whichever item the list assigns as its
            /// BindingContext.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The first QuestionInteractivePage in parentValues wins; if none is present, page
                // and listView are both null, and the command bindings below are built with a null
                // source.
                var page = parentValues.OfType<QuestionInteractivePage>().FirstOrDefault();
                var listView = page?.FindByName<SfListView>("MainListView");

                var sectionLabel = new Label
                {
                    Style = (Style)FindResource("HeaderLabelStyle"),
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0, 3, 0, 0)
                };
                sectionLabel.SetBinding(Label.TextProperty, "SectionHeader");
                var sectionTap = new TapGestureRecognizer();
                // The command is looked up on the list view's BindingContext rather than on the
                // item, so a single command instance serves every row; the item itself goes in as
                // the parameter on the next line.
                sectionTap.SetBinding(TapGestureRecognizer.CommandProperty, ListViewBinding(listView, "SectionLabelCommand"));
                sectionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                sectionLabel.GestureRecognizers.Add(sectionTap);

                var sectionNAButton = CreateCommandButton(listView, "ChangeSectionNACommand", "ButtonIconStyle");
                // NAImageConverter turns the item's SectionNA value into the icon image, so the
                // same button shows the state and toggles it through ChangeSectionNACommand.
                sectionNAButton.SetBinding(ImageButton.SourceProperty, new Binding("SectionNA", converter: (IValueConverter)FindResource("NAImageConverter")));

                var editSectionButton = CreateCommandButton(listView, "EditSectionCommand", "ButtonIconStyle");
                editSectionButton.Source = "edit.png";

                // The star column lets the section title take all leftover width, leaving the two
                // auto-sized columns just wide enough for the N/A and edit buttons on the right.
                var sectionHeader = new Grid
                {
                    Style = (Style)FindResource("QuestionHeaderStyle"),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                // The whole header hides when DisplaySectionHeader is false, and its background
                // follows SectionNA through SectionNABGColorConverter.
                sectionHeader.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
                sectionHeader.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SectionNA", converter: (IValueConverter)FindResource("SectionNABGColorConverter")));
                sectionHeader.Children.Add(sectionLabel, 0, 0);
                sectionHeader.Children.Add(sectionNAButton, 1, 0);
                sectionHeader.Children.Add(editSectionButton, 2, 0);

                var questionNAButton = CreateCommandButton(listView, "ChangeNACommand", "ButtonIcon28Style");
                questionNAButton.SetBinding(ImageButton.SourceProperty, new Binding("NotApplicable", converter: (IValueConverter)FindResource("NAImageConverter")));
                // Start keeps the N/A button at the top of its cell, so it stays beside the first
                // line of a question that wraps onto several lines.
                questionNAButton.VerticalOptions = LayoutOptions.Start;

                var questionLabel = new Label { Style = (Style)FindResource("LabelWithThemeStyle") };
                questionLabel.SetBinding(Label.TextProperty, "Question");

                // Column 1 is a fixed 8-unit gap between the N/A button in column 0 and the
                // question text in column 2, which takes the remaining width.
                var questionGrid = new Grid
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(8) },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                questionGrid.Children.Add(questionNAButton, 0, 0);
                questionGrid.Children.Add(questionLabel, 2, 0);

                var requiredButton = new ImageButton { Style = (Style)FindResource("ButtonIconStyle") };
                requiredButton.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)FindResource("RequiredControlIconConverter")));
                // The required indicator only shows for items whose Mandatory is true; its icon
                // comes from Incomplete through RequiredControlIconConverter, and it has no
                // command.
                requiredButton.SetBinding(VisualElement.IsVisibleProperty, "Mandatory");

                var failedReasonButton = CreateCommandButton(listView, "GotoFailedReasonCommand", "ButtonIconStyle");
                failedReasonButton.SetBinding(ImageButton.SourceProperty, "FailedImageFile");

                var notesButton = CreateCommandButton(listView, "GotoNotesCommand", "ButtonIconStyle");
                notesButton.SetBinding(ImageButton.SourceProperty, "NoteImageFile");

                var imagesButton = CreateCommandButton(listView, "GotoImageCommand", "ButtonIconStyle");
                imagesButton.SetBinding(ImageButton.SourceProperty, "CameraImageFile");

                var quickPhotoButton = CreateCommandButton(listView, "QuickPhotoCommand", "ButtonIconStyle");
                quickPhotoButton.Source = "cameraflash.png";

                // Five auto columns hold the required, failed-reason, notes, images and
                // quick-photo buttons in that order, all in a single row fixed at 26 units high.
                var actionGrid = new Grid
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(26) }
                    }
                };
                actionGrid.Children.Add(requiredButton, 0, 0);
                actionGrid.Children.Add(failedReasonButton, 1, 0);
                actionGrid.Children.Add(notesButton, 2, 0);
                actionGrid.Children.Add(imagesButton, 3, 0);
                actionGrid.Children.Add(quickPhotoButton, 4, 0);

                // The question grid gets the star column and the action buttons the auto column,
                // so the icons stay at the right edge and the question text wraps in the space
                // left over.
                var itemGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                itemGrid.Children.Add(questionGrid, 0, 0);
                itemGrid.Children.Add(actionGrid, 1, 0);

                var itemStack = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.White,
                    Children = { itemGrid }
                };

                var itemFrame = new Frame
                {
                    Style = (Style)FindResource("ItemFrameStyle"),
                    Content = itemStack
                };
                // The white inner stack covers everything but the padding, so the frame's padding
                // shows as a border of FrameBorderColor; for example, a FrameBorderWidth of 2
                // gives a 2-unit coloured band around the question.
                itemFrame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
                itemFrame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");
                // ShowSection hides only the question frame, while the section header above keeps
                // its own visibility from DisplaySectionHeader.
                itemFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowSection");

                var content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0),
                    Children = { sectionHeader, itemFrame }
                };

                var cellGrid = new Grid
                {
                    Style = (Style)FindResource("CellGridStyle"),
                    BackgroundColor = Color.White,
                    Children = { content }
                };

                return new ViewCell { View = cellGrid };
            }

            /// <summary>
            /// Shared by every command icon: listView is passed through to ListViewBinding
            /// unchanged, and the item bound to the cell is always the command parameter.
            /// </summary>
            private ImageButton CreateCommandButton(object listView, string command, string styleKey)
            {
                var button = new ImageButton { Style = (Style)FindResource(styleKey) };
                button.SetBinding(ImageButton.CommandProperty, ListViewBinding(listView, command));
                button.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
                return button;
            }

            private static Binding ListViewBinding(object listView, string command)
            {
                // The path starts at the list view and reads its BindingContext, then the named
                // command on it, so a command that is renamed on the view model must be renamed in
                // these strings too.
                return new Binding("BindingContext." + command, source: listView);
            }

            /// <summary>
            /// Searches the VisualElements in parentValues in their enumeration order and returns
            /// the first dictionary that holds the key, so an earlier element's entry hides a later
            /// one's.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var element in parentValues.OfType<VisualElement>())
                {
                    if (element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                // Only reached when no element held the key; the application dictionary's indexer
                // throws when the key is missing there as well, and callers cast the result
                // directly to Style or IValueConverter.
                return Application.Current.Resources[key];
            }
        }
    }
}
