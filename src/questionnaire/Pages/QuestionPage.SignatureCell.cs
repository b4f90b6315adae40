/*
 * Builds in code the list cell for a signature question: an optional section header, a question
 * row with a tap target and a required icon, and an expandable area with the signature image and
 * four action buttons. Value bindings resolve against the cell's own item, while command bindings
 * use the list view named MainListView as source and read commands from its BindingContext. Each
 * command gets the current binding context as its parameter. Styles and converters come from
 * FindTemplateResource, which checks the page's resources before the application's.
 */
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        /// <summary>
        /// Returns a new ViewCell each call. No data is set here; every value arrives through
        /// bindings once the list assigns the cell's binding context.
        /// </summary>
        private ViewCell CreateSignatureQuestionCell()
        {
            // The list view is used as a binding source, so commands are read from its
            // BindingContext rather than from the row item.
            var mainListView = this.FindByName("MainListView");

            var sectionHeaderLabel = new Label
            {
                Style = (Style)FindTemplateResource("HeaderLabelStyle")
            };
            sectionHeaderLabel.SetBinding(Label.TextProperty, "SectionHeader");

            var sectionHeader = new StackLayout
            {
                Style = (Style)FindTemplateResource("QuestionHeaderStyle"),
                Children =
                {
                    sectionHeaderLabel
                }
            };
            // The header stays in the layout but is hidden unless DisplaySectionHeader is true.
            sectionHeader.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");

            var questionTap = new TapGestureRecognizer();
            questionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.QuestionLabelCommand", source: mainListView));
            // The "." path passes the tapped row's item, so one shared command can tell which
            // question was tapped.
            questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var questionLabel = new Label
            {
                Style = (Style)FindTemplateResource("LabelWithThemeStyle")
            };
            Grid.SetColumn(questionLabel, 0);
            questionLabel.SetBinding(Label.TextProperty, "Question");
            questionLabel.GestureRecognizers.Add(questionTap);

            var requiredIcon = new ImageButton
            {
                Style = (Style)FindTemplateResource("ButtonIconStyle")
            };
            Grid.SetColumn(requiredIcon, 1);
            // The converter picks the icon from Incomplete, while RequiredSTO decides whether the
            // icon is shown at all.
            requiredIcon.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: (IValueConverter)FindTemplateResource("RequiredControlIconConverter")));
            requiredIcon.SetBinding(VisualElement.IsVisibleProperty, "RequiredSTO");

            // Column 0 is Star, so the label takes all remaining width; the third Auto column has
            // no child and takes no width.
            var questionGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
                Children =
                {
                    questionLabel,
                    requiredIcon
                }
            };

            var signatureImage = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 90,
                WidthRequest = 120,
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.White
            };
            // The ByteArrayToImageSource converter links the bytes and the image; TwoWay mode also
            // sends Source changes back through it to BinaryValue.
            signatureImage.SetBinding(Image.SourceProperty, new Binding("BinaryValue", BindingMode.TwoWay, (IValueConverter)FindTemplateResource("ByteArrayToImageSource")));

            // Each button requests a width of 150, so the WrapLayout moves buttons to new lines on
            // narrow screens.
            var signatureButtons = new WrapLayout();
            signatureButtons.Children.Add(CreateSignatureActionButton("Clear", "BindingContext.ClearSignatureCommand", mainListView));
            signatureButtons.Children.Add(CreateSignatureActionButton("Upload Image", "BindingContext.UploadSignatureCommand", mainListView));
            signatureButtons.Children.Add(CreateSignatureActionButton("Capture Image", "BindingContext.TakeSignatureCommand", mainListView));
            signatureButtons.Children.Add(CreateSignatureActionButton("Sign Digitally", "BindingContext.SignDigitalSignatureCommand", mainListView));

            var expandedContent = new StackLayout
            {
                Children =
                {
                    new StackLayout
                    {
                        Padding = new Thickness(0, 5, 0, 5),
                        Children =
                        {
                            signatureImage
                        }
                    },
                    signatureButtons
                }
            };
            // While IsExpanded is false, the image and buttons are hidden and only the header and
            // question row show.
            expandedContent.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");

            var frame = new Frame
            {
                Style = (Style)FindTemplateResource("ItemFrameStyle"),
                Content = new Grid
                {
                    Style = (Style)FindTemplateResource("CellGridStyle"),
                    BackgroundColor = Color.White,
                    Children =
                    {
                        new StackLayout
                        {
                            VerticalOptions = LayoutOptions.Fill,
                            Children =
                            {
                                sectionHeader,
                                questionGrid,
                                expandedContent
                            }
                        }
                    }
                }
            };
            // The inner grid is white, so the frame's padding shows its background around it as a
            // border whose width and colour come from the item.
            frame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
            frame.SetBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor");

            return new ViewCell
            {
                View = frame
            };
        }

        /// <summary>
        /// Binds the command on mainListView and passes the button's binding context, the row item,
        /// as the parameter.
        /// </summary>
        private Button CreateSignatureActionButton(string text, string commandPath, object mainListView)
        {
            var button = new Button
            {
                Style = (Style)FindTemplateResource("ButtonStyle"),
                Text = text,
                WidthRequest = 150
            };
            button.SetBinding(Button.CommandProperty, new Binding(commandPath, source: mainListView));
            button.SetBinding(Button.CommandParameterProperty, new Binding("."));
            return button;
        }

        private object FindTemplateResource(string key)
        {
            // Page resources take priority, so a page can override an application-wide style or
            // converter under the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // If neither dictionary has the key, this indexer throws KeyNotFoundException instead
            // of returning null.
            return Application.Current.Resources[key];
        }
    }
}
