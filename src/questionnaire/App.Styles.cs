/*
 * Builds the app's named colors and styles in code and installs them as application resources.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Questionnaire {
    public partial class App : Application {

        /// <summary>
        /// The dictionary is assigned to Resources only after every entry is added.
        /// </summary>
        private void InitializeComponent() {
            var resources = new ResourceDictionary();

            resources.Add("PageBackgroundColor", Color.Yellow);
            resources.Add("HeadingTextColor", Color.Black);
            resources.Add("NormalTextColor", Color.Blue);

            resources.Add("LabelWithThemeStyle", new Style(typeof(Label)) {
                Setters = {
                    new Setter {
                        Property = Label.TextColorProperty,
                        Value = new OnPlatform<Color> {
                            Platforms = {
                                new On { Platform = new List<string> { "Android" }, Value = Color.Black }
                            }
                        }
                    },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold }
                }
            });

            resources.Add("EntryWithThemeStyle", new Style(typeof(Entry)) {
                Setters = {
                    new Setter {
                        Property = Entry.TextColorProperty,
                        Value = new OnPlatform<Color> {
                            Platforms = {
                                new On { Platform = new List<string> { "Android" }, Value = Color.Black }
                            }
                        }
                    },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 50, 0) }
                }
            });

            resources.Add("EntryWithThemeStyle2", new Style(typeof(Entry)) {
                Setters = {
                    new Setter {
                        Property = Entry.TextColorProperty,
                        Value = new OnPlatform<Color> {
                            Platforms = {
                                new On { Platform = new List<string> { "Android" }, Value = Color.Black }
                            }
                        }
                    }
                }
            });

            resources.Add("HeaderFrameStyle", new Style(typeof(Frame)) {
                Setters = {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(4, 6, 6, 4) },
                    new Setter { Property = Frame.OutlineColorProperty, Value = Color.Blue },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#ffffc0") },
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 6f },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Fill }
                }
            });

            resources.Add("ItemFrameStyle", new Style(typeof(Frame)) {
                Setters = {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(4, 10, 4, 10) },
                    new Setter { Property = Frame.OutlineColorProperty, Value = Color.Blue },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White },
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 6f },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Fill }
                }
            });

            resources.Add("PageStyle", new Style(typeof(Grid)) {
                Setters = {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.LightGray },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(2, 2, 2, 2) }
                }
            });

            resources.Add("AppLabelStyle", new Style(typeof(Label)) {
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value = 26d },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.TextColorProperty, Value = Color.White },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            });

            resources.Add("HeaderLabelStyle", new Style(typeof(Label)) {
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Label)) },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Blue },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#ffffc0") },
                    new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.WordWrap }
                }
            });

            resources.Add("ProjectLabelStyle", new Style(typeof(Label)) {
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Label)) },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Blue },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#ffffc0") },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            });

            resources.Add("SectionLabelStyle", new Style(typeof(Label)) {
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Label)) },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Blue },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            });

            resources.Add("SectionEntryStyle", new Style(typeof(Entry)) {
                Setters = {
                    new Setter { Property = Entry.FontSizeProperty, Value = 14d },
                    new Setter { Property = Entry.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = Entry.TextColorProperty, Value = Color.Blue },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White },
                    new Setter { Property = Entry.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 220d },
                    new Setter { Property = InputView.MaxLengthProperty, Value = 60 }
                }
            });

            resources.Add("ItemLabelStyle", new Style(typeof(Label)) {
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Label)) },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.WordWrap }
                }
            });

            resources.Add("ItemLabelBGStyle", new Style(typeof(Label)) {
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Label)) },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.WordWrap },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White }
                }
            });

            resources.Add("SwitchLabelStyle", new Style(typeof(Label)) {
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Label)) },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 5, 0, 0) },
                    new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.WordWrap }
                }
            });

            resources.Add("CellGridStyle", new Style(typeof(Grid)) {
                Setters = {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(5, 0, 5, 0) },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Fill }
                }
            });

            resources.Add("NoPaddingCellGridStyle", new Style(typeof(Grid)) {
                Setters = {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(0, 0, 0, 0) }
                }
            });

            resources.Add("ListViewStyle", new Style(typeof(ListView)) {
                Setters = {
                    new Setter { Property = ListView.HasUnevenRowsProperty, Value = true },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White }
                }
            });

            resources.Add("SectionButtonLinkStyle", new Style(typeof(Button)) {
                Setters = {
                    new Setter { Property = Button.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Button)) },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 120d },
                    new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Button.TextColorProperty, Value = Color.Blue }
                }
            });

            resources.Add("ButtonImageStyle", new Style(typeof(Button)) {
                Setters = {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 26d },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 40d },
                    new Setter { Property = Button.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Button)) }
                }
            });

            resources.Add("ButtonIconStyle", new Style(typeof(ImageButton)) {
                Setters = {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 26d },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 40d },
                    new Setter { Property = ImageButton.AspectProperty, Value = Aspect.AspectFit },
                    new Setter { Property = ImageButton.PaddingProperty, Value = new Thickness(6, 0) },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent }
                }
            });

            resources.Add("ButtonIcon28Style", new Style(typeof(ImageButton)) {
                Setters = {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 28d },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 28d },
                    new Setter { Property = ImageButton.AspectProperty, Value = Aspect.AspectFit },
                    new Setter { Property = ImageButton.PaddingProperty, Value = new Thickness(0, 0) },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent }
                }
            });

            resources.Add("ButtonSFImageStyle", new Style(typeof(Button)) {
                Setters = {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 26d },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 70d },
                    new Setter { Property = Button.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Button)) }
                }
            });

            resources.Add("HeaderButtonLinkStyle", new Style(typeof(Button)) {
                Setters = {
                    new Setter { Property = Button.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Button)) },
                    new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start }
                }
            });

            resources.Add("HeaderStyle", new Style(typeof(Label)) {
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Label)) },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Blue },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Start }
                }
            });

            resources.Add("HeaderOutlineStyle", new Style(typeof(StackLayout)) {
                Setters = {
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(10, 4) },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Blue }
                }
            });

            resources.Add("ButtonStyle", new Style(typeof(Button)) {
                Setters = {
                    new Setter { Property = Button.FontSizeProperty, Value = 16d },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.LightGray },
                    new Setter { Property = Button.TextColorProperty, Value = Color.Black },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 90d },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 30d },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(0, 0) }
                }
            });

            resources.Add("ListViewCellLabelStyle", new Style(typeof(Label)) {
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Label)) },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.WordWrap }
                }
            });

            resources.Add("ListItemPadding", new Style(typeof(ContentView)) {
                Setters = {
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(2, 1, 2, 1) }
                }
            });

            resources.Add("ListViewImageLabelStyle", new Style(typeof(Label)) {
                Setters = {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(15, 0, 0, 0) },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.FontFamilyProperty, Value = "Tohoma" }
                }
            });

            resources.Add("ListViewImageStyle", new Style(typeof(Image)) {
                Setters = {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 70d },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 35d }
                }
            });

            resources.Add("ListViewPdfLabelStyle", new Style(typeof(Label)) {
                Setters = {
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 35d },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.FontFamilyProperty, Value = "Tohoma" },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            });

            resources.Add("ViewCellFrameStyle", new Style(typeof(Frame)) {
                Setters = {
                    new Setter { Property = Frame.OutlineColorProperty, Value = Color.Blue },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(10, 0, 0, 0) },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(0, 0, 0, 0) },
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 10f }
                }
            });

            resources.Add("QuestionHeaderStyle", new Style(typeof(StackLayout)) {
                Setters = {
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(5, 4, 5, 4) },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.LightYellow }
                }
            });

            resources.Add("SwipeCellGridStyle", new Style(typeof(Grid)) {
                Setters = {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Blue },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter {
                        Property = View.MarginProperty,
                        Value = new OnPlatform<Thickness> {
                            Platforms = {
                                new On { Platform = new List<string> { "iOS" }, Value = new Thickness(0, 0, 0, 0) }
                            }
                        }
                    },
                    new Setter {
                        Property = Layout.PaddingProperty,
                        Value = new OnPlatform<Thickness> {
                            Platforms = {
                                new On { Platform = new List<string> { "iOS" }, Value = new Thickness(0, 0, 0, 0) }
                            }
                        }
                    }
                }
            });

            resources.Add("SwipeButtonTextStyle", new Style(typeof(Button)) {
                Setters = {
                    new Setter { Property = Button.TextColorProperty, Value = Color.White },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter {
                        Property = Button.FontSizeProperty,
                        Value = new OnPlatform<double> {
                            Platforms = {
                                new On { Platform = new List<string> { "iOS" }, Value = 17d },
                                new On { Platform = new List<string> { "Android" }, Value = 13d }
                            }
                        }
                    }
                }
            });

            resources.Add("SwipeStackLayoutStyle", new Style(typeof(StackLayout)) {
                Setters = {
                    new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter {
                        Property = Layout.PaddingProperty,
                        Value = new OnPlatform<Thickness> {
                            Platforms = {
                                new On { Platform = new List<string> { "iOS" }, Value = new Thickness(0, 6, 0, 6) },
                                new On { Platform = new List<string> { "Android" }, Value = new Thickness(0, 0, 0, 0) }
                            }
                        }
                    }
                }
            });

            this.Resources = resources;
        }
    }
}
