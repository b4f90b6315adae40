/*
 * Builds the list row for a custom question entirely in code. The row is a ViewCell whose controls
 * take their styles and converters from the page's or the application's resources, and whose
 * display properties bind to the row's item. Commands bind through MainListView's BindingContext,
 * so taps and edits reach the page's view model rather than the item. FindTemplateResource
 * resolves every resource key, and LoadDataTemplate uses it while assembling the tree. The tree
 * holds an optional section header, then a frame. The frame contains the not-applicable toggle,
 * the question prompt and its read-only answer text, a strip of status and action icons, and an
 * expandable pair of text entries.
 */
using Xamarin.Forms;
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        /// <summary>
        /// Looks up a resource key, checking the page's own dictionary before the application's, so
        /// a page entry with the same key overrides the application-wide one. The result is
        /// returned as object, and callers cast it to Style or IValueConverter. An entry of the
        /// wrong type therefore throws InvalidCastException while the row is being built, not when
        /// it is drawn.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            // The null check lets a page with no Resources dictionary fall through to the
            // application lookup. TryGetValue avoids an exception when the key is simply absent at
            // page level.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                // A page-level hit is returned at once, and the application dictionary is never
                // consulted for that key.
                return value;
            }

            // Fallback to the application dictionary through its indexer. Unlike the TryGetValue
            // above, the indexer throws KeyNotFoundException when the key is missing, so a
            // mistyped key in the template fails the whole row build. This line also reads
            // Application.Current, which must be set by the time rows are created.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Returns object, so its signature matches Func&lt;object&gt;, the factory form
        /// DataTemplate accepts. Each call creates a fresh, independent control tree and repeats
        /// every resource lookup and GridLength conversion, so no control is shared between rows.
        /// Because the tree is rebuilt on every call, a change here affects every row the list
        /// creates from then on.
        /// </summary>
        private object LoadDataTemplate()
        {
            // The cell's BindingContext is the row item, which is why plain paths such as
            // "SectionHeader" resolve against the item. The outer grid gets a fixed white
            // background on top of CellGridStyle, so any background the style sets is overridden.
            return new ViewCell
            {
                View = new Grid
                {
                    Style = (Style)FindTemplateResource("CellGridStyle"),
                    BackgroundColor = Color.White,
                    Children =
                    {
                        new StackLayout
                        {
                            // This vertical stack places the section header directly above the
                            // question frame. Fill lets the stack take the full height the cell
                            // grid gives it.
                            VerticalOptions = LayoutOptions.Fill,
                            Padding = new Thickness(0),
                            Children =
                            {
                                #region Section Header Layout
                                new Grid
                                {
                                    // The header grid defines three columns, one star and two
                                    // Auto, but only column 0 holds a child. The two Auto columns
                                    // are empty and take no width, so the label gets the full row.
                                    // The whole header is hidden unless the item's
                                    // DisplaySectionHeader is true. Its background comes from
                                    // SectionNA through SectionNABGColorConverter, so a section
                                    // marked not applicable is shown in a different colour.
                                    Style = (Style)FindTemplateResource("QuestionHeaderStyle"),
                                    ColumnDefinitions =
                                    {
                                        new ColumnDefinition{Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")},
                                        new ColumnDefinition{Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                                        new ColumnDefinition{Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")}
                                    },
                                    Children =
                                    {
                                        new Label
                                        {
                                            // The label background is transparent so that the
                                            // grid's converter-driven SectionNA colour shows
                                            // behind the text. The label's top padding of 3 shifts
                                            // the text down slightly within the header grid.
                                            Style = (Style)FindTemplateResource("HeaderLabelStyle"),
                                            BackgroundColor = Color.Transparent,
                                            Padding = new Thickness(0,3,0,0)
                                        }
                                        .InColumn(0)
                                        .WithBinding(Label.TextProperty, "SectionHeader")
                                    }
                                }
                                .WithBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader")
                                .WithBinding(VisualElement.BackgroundColorProperty, "SectionNA", converter: (IValueConverter)FindTemplateResource("SectionNABGColorConverter")),
                                #endregion
                                new Frame
                                {
                                    Style = (Style)FindTemplateResource("ItemFrameStyle"),
                                    Content = new StackLayout
                                    {
                                        Margin = new Thickness(0),
                                        Padding = new Thickness(0),
                                        BackgroundColor = Color.White,
                                        Children =
                                        {
                                            new Grid
                                            {
                                                // The enclosing frame binds Padding to
                                                // FrameBorderWidth and its background to
                                                // FrameBorderColor. Its inner stack is white, so the
                                                // padded ring around it appears as a coloured border
                                                // whose thickness the item controls. The frame is
                                                // hidden entirely when ShowSection is false. This
                                                // grid puts the question content in a star column
                                                // and the icon strip in an Auto column on the right.
                                                // Neither child sets a row, so both sit in row 0,
                                                // and the second Auto row stays empty with zero
                                                // height.
                                                Margin = new Thickness(0),
                                                Padding = new Thickness(0),
                                                ColumnDefinitions =
                                                {
                                                    new ColumnDefinition{Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")},
                                                    new ColumnDefinition{Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")}
                                                },
                                                RowDefinitions =
                                                {
                                                    new RowDefinition{Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                                                    new RowDefinition{Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")}
                                                },
                                                Children =
                                                {
                                                    new Grid
                                                    {
                                                        // Left-hand block laid out as three Auto rows by
                                                        // three columns (Auto, fixed 8, star). Column 0
                                                        // holds the NA toggle, and column 1 holds an
                                                        // 8-unit-wide coloured bar whose background is bound
                                                        // to QuestionBarBackground. Column 2 holds the
                                                        // tappable prompt in row 0 and the answer text in
                                                        // row 1. No child uses row 2, so it collapses to
                                                        // nothing.
                                                        Padding = new Thickness(0),
                                                        Margin = new Thickness(0),
                                                        RowDefinitions =
                                                        {
                                                            new RowDefinition{Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                                                            new RowDefinition{Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                                                            new RowDefinition{Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")}
                                                        },
                                                        ColumnDefinitions =
                                                        {
                                                            new ColumnDefinition{Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                                                            new ColumnDefinition{Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("8")},
                                                            new ColumnDefinition{Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")}
                                                        },
                                                        Children =
                                                        {
                                                            new ImageButton
                                                            {
                                                                // Start alignment keeps the icon pinned to the top
                                                                // of its row when the prompt in column 2 wraps to
                                                                // several lines. The image comes from NotApplicable
                                                                // through NAImageConverter, so it reflects the
                                                                // item's NA state. Tapping runs ChangeNACommand on
                                                                // MainListView's BindingContext, because the cell's
                                                                // own context is the item, which holds no commands.
                                                                // The prompt label next to it shows fixed text and
                                                                // forwards taps to QuestionLabelCommand in the same
                                                                // way. Its answer stack below shows the item's
                                                                // QuestionText and TextValue only while
                                                                // ShowTextAnswer is true.
                                                                Style = (Style)FindTemplateResource("ButtonIcon28Style"),
                                                                VerticalOptions = LayoutOptions.Start
                                                            }
                                                            .InRow(0).InColumn(0)
                                                            .WithBinding(ImageButton.SourceProperty, "NotApplicable", converter: (IValueConverter)FindTemplateResource("NAImageConverter"))
                                                            .WithBinding(ImageButton.CommandProperty, "BindingContext.ChangeNACommand", source: MainListView)
                                                            .WithBinding(ImageButton.CommandParameterProperty),
                                                            new StackLayout()
                                                            .InRow(0).InColumn(1)
                                                            .WithBinding(VisualElement.BackgroundColorProperty, "QuestionBarBackground"),
                                                            new Label
                                                            {
                                                                Text = "Enter your custom question",
                                                                Style = (Style)FindTemplateResource("LabelWithThemeStyle"),
                                                                GestureRecognizers =
                                                                {
                                                                    new TapGestureRecognizer()
                                                                    .WithBinding(TapGestureRecognizer.CommandProperty, "BindingContext.QuestionLabelCommand", source: MainListView)
                                                                    .WithBinding(TapGestureRecognizer.CommandParameterProperty)
                                                                }
                                                            }
                                                            .InRow(0).InColumn(2),
                                                            new StackLayout
                                                            {
                                                                Orientation = StackOrientation.Vertical,
                                                                Children =
                                                                {
                                                                    new Label{Style = (Style)FindTemplateResource("LabelWithThemeStyle")}.WithBinding(Label.TextProperty, "QuestionText"),
                                                                    new Label{Style = (Style)FindTemplateResource("LabelWithThemeStyle")}.WithBinding(Label.TextProperty, "TextValue")
                                                                }
                                                            }
                                                            .InRow(1).InColumn(2)
                                                            .WithBinding(VisualElement.IsVisibleProperty, "ShowTextAnswer")
                                                        }
                                                    }
                                                    .InColumn(0),
                                                    new Grid
                                                    {
                                                        Padding = new Thickness(0),
                                                        Margin = new Thickness(0),
                                                        ColumnDefinitions =
                                                        {
                                                            new ColumnDefinition{Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                                                            new ColumnDefinition{Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                                                            new ColumnDefinition{Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                                                            new ColumnDefinition{Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")},
                                                            new ColumnDefinition{Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")}
                                                        },
                                                        RowDefinitions =
                                                        {
                                                            new RowDefinition{Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("26")}
                                                        },
                                                        Children =
                                                        {
                                                            new ImageButton
                                                            {
                                                                // The icon strip has a single row fixed at 26 units
                                                                // tall, with five Auto columns that each hug their
                                                                // icon. This first icon has no command and only
                                                                // indicates status: it shows only for Mandatory
                                                                // items, and its image switches on Incomplete
                                                                // through RequiredControlIconConverter. The next
                                                                // three icons show images named by the item
                                                                // (FailedImageFile, NoteImageFile, CameraImageFile)
                                                                // and send the item to the failed-reason, notes and
                                                                // image commands. The last icon always shows
                                                                // cameraflash.png and runs QuickPhotoCommand.
                                                                Style = (Style)FindTemplateResource("ButtonIconStyle")
                                                            }
                                                            .InColumn(0)
                                                            .WithBinding(ImageButton.SourceProperty, "Incomplete", converter: (IValueConverter)FindTemplateResource("RequiredControlIconConverter"))
                                                            .WithBinding(VisualElement.IsVisibleProperty, "Mandatory"),
                                                            new ImageButton
                                                            {
                                                                Style = (Style)FindTemplateResource("ButtonIconStyle")
                                                            }
                                                            .InColumn(1)
                                                            .WithBinding(ImageButton.SourceProperty, "FailedImageFile")
                                                            .WithBinding(ImageButton.CommandProperty, "BindingContext.GotoFailedReasonCommand", source: MainListView)
                                                            .WithBinding(ImageButton.CommandParameterProperty),
                                                            new ImageButton
                                                            {
                                                                Style = (Style)FindTemplateResource("ButtonIconStyle")
                                                            }
                                                            .InColumn(2)
                                                            .WithBinding(ImageButton.SourceProperty, "NoteImageFile")
                                                            .WithBinding(ImageButton.CommandProperty, "BindingContext.GotoNotesCommand", source: MainListView)
                                                            .WithBinding(ImageButton.CommandParameterProperty),
                                                            new ImageButton
                                                            {
                                                                Style = (Style)FindTemplateResource("ButtonIconStyle")
                                                            }
                                                            .InColumn(3)
                                                            .WithBinding(ImageButton.SourceProperty, "CameraImageFile")
                                                            .WithBinding(ImageButton.CommandProperty, "BindingContext.GotoImageCommand", source: MainListView)
                                                            .WithBinding(ImageButton.CommandParameterProperty),
                                                            new ImageButton
                                                            {
                                                                Source = (ImageSource)new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("cameraflash.png"),
                                                                Style = (Style)FindTemplateResource("ButtonIconStyle")
                                                            }
                                                            .InColumn(4)
                                                            .WithBinding(ImageButton.CommandProperty, "BindingContext.QuickPhotoCommand", source: MainListView)
                                                            .WithBinding(ImageButton.CommandParameterProperty)
                                                        }
                                                    }
                                                    .InColumn(1)
                                                }
                                            },
                                            new StackLayout
                                            {
                                                Children =
                                                {
                                                    #region Entry details section
                                                    new CustomEntry
                                                    {
                                                        // First entry, the editable counterpart of the
                                                        // read-only QuestionText label above. The TwoWay
                                                        // binding writes typed text straight back into the
                                                        // item, so the label shows the edit as the user
                                                        // types. MaxLength of 1000 caps the input length.
                                                        // IsEnabled is bound to the view model's
                                                        // IsControlEnabled rather than to anything on the
                                                        // item, so one page-wide flag locks or unlocks every
                                                        // row's entries together.
                                                        Style = (Style)FindTemplateResource("EntryWithThemeStyle"),
                                                        MaxLength = 1000,
                                                        Behaviors =
                                                        {
                                                            new EventToCommandBehavior
                                                            {
                                                                // Attaching the Unfocused event to
                                                                // EntryUnfocusedCommand gives the view model a
                                                                // notice when the user leaves the field. This comes
                                                                // in addition to the TwoWay text binding, which
                                                                // already updates the item on each change. The
                                                                // command source is MainListView's context, as with
                                                                // the icon commands, so the handler lives on the
                                                                // view model.
                                                                EventName = "Unfocused",
                                                                UseInputParameter = true
                                                            }
                                                            .WithBinding(EventToCommandBehavior.CommandProperty, "BindingContext.EntryUnfocusedCommand", source: MainListView)
                                                            .WithBinding(EventToCommandBehavior.CommandParameterProperty)
                                                        }
                                                    }
                                                    .WithBinding(Entry.TextProperty, "QuestionText", mode: BindingMode.TwoWay)
                                                    .WithBinding(VisualElement.IsEnabledProperty, "BindingContext.IsControlEnabled", source: MainListView),
                                                    new CustomEntry
                                                    {
                                                        Style = (Style)FindTemplateResource("EntryWithThemeStyle"),
                                                        MaxLength = 1000,
                                                        Behaviors =
                                                        {
                                                            new EventToCommandBehavior
                                                            {
                                                                // The second entry edits TextValue with the same
                                                                // length limit, enabled flag and Unfocused behaviour
                                                                // as the first. Both entries bind the same command
                                                                // and declare their parameter binding the same way,
                                                                // so nothing in the command or parameter bindings
                                                                // themselves tells the handler which field lost
                                                                // focus. The stack holding both entries is visible
                                                                // only while the item's IsExpanded is true.
                                                                // Collapsing a row therefore hides the editors but
                                                                // keeps the read-only answer labels governed by
                                                                // ShowTextAnswer.
                                                                EventName = "Unfocused",
                                                                UseInputParameter = true
                                                            }
                                                            .WithBinding(EventToCommandBehavior.CommandProperty, "BindingContext.EntryUnfocusedCommand", source: MainListView)
                                                            .WithBinding(EventToCommandBehavior.CommandParameterProperty)
                                                        }
                                                    }
                                                    .WithBinding(Entry.TextProperty, "TextValue", mode: BindingMode.TwoWay)
                                                    .WithBinding(VisualElement.IsEnabledProperty, "BindingContext.IsControlEnabled", source: MainListView)
                                                    #endregion
                                                }
                                            }
                                            .WithBinding(VisualElement.IsVisibleProperty, "IsExpanded")
                                        }
                                    }
                                }
                                .WithBinding(Layout.PaddingProperty, "FrameBorderWidth")
                                .WithBinding(VisualElement.BackgroundColorProperty, "FrameBorderColor")
                                .WithBinding(VisualElement.IsVisibleProperty, "ShowSection")
                            }
                        }
                    }
                }
            };
        }
    }
}
