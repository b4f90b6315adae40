/*
 * Builds, in code rather than XAML, the list cell that shows one integer question on the submit
 * page. Each cell is a Frame that wraps a white grid. The grid holds an optional section header, a
 * row with the question text beside five icon buttons, and an expandable area with a numeric entry
 * and its unit label. Item values such as Question, IntegerValue and NotApplicable bind to the
 * cell's own binding context. Every command and the enabled state reach back through MainListView
 * to the page's SubmitViewModel, and the item itself is passed as each command's parameter.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Questionnaire.Core.ViewModels;
using Questionnaire.Core.Behaviors;

using syncfusion = Syncfusion.ListView.XForms;
using progressBar = Syncfusion.XForms.ProgressBar;
using Syncfusion.ListView.XForms;

namespace Questionnaire.Core.Pages
{
    #region XAML
	public partial class SubmitPage : BasePage<SubmitViewModel>
	{
        /// <summary>
        /// Returns a fresh ViewCell on each call, so every row gets its own controls; the object
        /// return type matches the Func&lt;object&gt; factory that a Xamarin.Forms DataTemplate
        /// accepts. MainListView must already be assigned when this runs, because the command
        /// bindings capture it as their Source.
        /// </summary>
        private object LoadDataTemplate()
        {

            #region Item Template

            // Each Application.Current.Resources lookup here and below casts a keyed resource, and
            // the ResourceDictionary indexer throws if the key is absent, so styles such as
            // ItemFrameStyle must be registered before the first cell is built.
            var frame = new Frame()
            {
                Style = (Style)Application.Current.Resources["ItemFrameStyle"]
            };

            // Padding and background are bound per item, and the white cellGrid covers the frame's
            // content area, so only a band of FrameBorderColor as wide as FrameBorderWidth shows
            // around the edge as the cell's border; zero padding leaves no visible border.
            frame.SetBinding(Frame.PaddingProperty, new Binding() { Path = "FrameBorderWidth" });
            frame.SetBinding(Frame.BackgroundColorProperty, new Binding() { Path = "FrameBorderColor" });

            var cellGrid = new Grid()
            {
                Style = (Style)Application.Current.Resources["CellGridStyle"],
                BackgroundColor = Color.White
            };

            var stackLayout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Fill
            };

            var headerLayout = new StackLayout()
            {
                Style = (Style)Application.Current.Resources["QuestionHeaderStyle"]
            };
            // The section header row is shown only for items whose DisplaySectionHeader is true.
            headerLayout.SetBinding(StackLayout.IsVisibleProperty, new Binding() { Path = "DisplaySectionHeader" });

            var inspectionLabel = new Label()
            {
                Style = (Style)Application.Current.Resources["HeaderLabelStyle"]
            };
            inspectionLabel.SetBinding(Label.TextProperty, new Binding() { Path = "SectionHeader" });
            headerLayout.Children.Add(inspectionLabel);
            stackLayout.Children.Add(headerLayout);

            var questionsGrid = new Grid()
            {
                Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"]
            };

            // The Star width gives the question text all the space left after the Auto icon
            // column, so a long question wraps instead of pushing the icons out of the cell.
            var greyColumn = new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            };

            var transColumn = new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Auto)
            };

            questionsGrid.ColumnDefinitions.Add(greyColumn);
            questionsGrid.ColumnDefinitions.Add(transColumn);

            // Question
            var questionLabel = new Label()
            {
                FontAttributes = FontAttributes.Bold
            };
            questionLabel.SetValue(Grid.ColumnProperty, 0);
            questionLabel.SetBinding(Label.TextProperty, new Binding() { Path = "Question" });
            var questionLabelTGR = new TapGestureRecognizer();
            // Controls in the cell inherit the item as their binding context, so the command is
            // read from MainListView's BindingContext, the page view model; building the path with
            // nameof keeps it in step with the property name.
            questionLabelTGR.SetBinding(TapGestureRecognizer.CommandProperty, new Binding
            {
                Source = MainListView,
                Path = "BindingContext." + nameof(SubmitViewModel.QuestionLabelCommand)
            });
            // Binding(".") passes the whole bound item as the command parameter, which tells
            // QuestionLabelCommand which question was tapped.
            questionLabelTGR.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            questionLabel.GestureRecognizers.Add(questionLabelTGR);

            questionsGrid.Children.Add(questionLabel);

            // Icons for Complete/ Failed/ Note/ Image
            var iconGrid = new Grid
            {
                Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"]
            };
            // The icon grid sits in the Auto column of questionsGrid, so its width is the total of
            // its five Auto columns, each sized to its own button.
            iconGrid.SetValue(Grid.ColumnProperty, 1);

            var redColumn = new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Auto),
            };

            var orangeColumn = new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Auto),
            };

            var yellowColumn = new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Auto),
            };

            var blueColumn = new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Auto),
            };

            var naColumn = new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Auto),
            };

            // A single 26-unit Absolute row fixes the height of the icon strip, whatever the image
            // sizes.
            var iconRow = new RowDefinition()
            {
                Height = new GridLength(26, GridUnitType.Absolute)
            };
            iconGrid.ColumnDefinitions.Add(redColumn);
            iconGrid.ColumnDefinitions.Add(orangeColumn);
            iconGrid.ColumnDefinitions.Add(yellowColumn);
            iconGrid.ColumnDefinitions.Add(blueColumn);
            iconGrid.ColumnDefinitions.Add(naColumn);
            iconGrid.RowDefinitions.Add(iconRow);

            var passedButton = new ImageButton()
            {
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
            };
            passedButton.SetValue(Grid.ColumnProperty, 0);
            // This icon has no command; its image comes from the Incomplete value through
            // RequiredControlIconConverter, and it is visible only for Mandatory items.
            passedButton.SetBinding(ImageButton.SourceProperty,
                new Binding()
                {
                    Converter = (IValueConverter)Application.Current.Resources["RequiredControlIconConverter"],
                    Path = "Incomplete"
                });
            passedButton.SetBinding(Image.IsVisibleProperty, new Binding() { Path = "Mandatory" });

            iconGrid.Children.Add(passedButton);

            var failedButton = new ImageButton()
            {
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
            };
            failedButton.SetValue(Grid.ColumnProperty, 1);
            // The failed, notes and camera buttons follow one pattern: the image file name comes
            // from the item, the command comes from the page view model, and the item itself is
            // the parameter.
            failedButton.SetBinding(ImageButton.SourceProperty, new Binding() { Path = "FailedImageFile" });
            failedButton.SetBinding(ImageButton.CommandProperty, new Binding()
            {
                Source = MainListView,
                Path = "BindingContext." + nameof(SubmitViewModel.GotoFailedReasonCommand)
            });
            failedButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

            iconGrid.Children.Add(failedButton);

            var notesButton = new ImageButton()
            {
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
            };
            notesButton.SetValue(Grid.ColumnProperty, 2);
            notesButton.SetBinding(ImageButton.SourceProperty, new Binding() { Path = "NoteImageFile" });
            notesButton.SetBinding(ImageButton.CommandProperty, new Binding()
            {
                Source = MainListView,
                Path = "BindingContext." + nameof(SubmitViewModel.GotoNotesCommand)
            });
            notesButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

            iconGrid.Children.Add(notesButton);

            var cameraButton = new ImageButton()
            {
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
            };
            cameraButton.SetValue(Grid.ColumnProperty, 3);
            cameraButton.SetBinding(ImageButton.SourceProperty, new Binding() { Path = "CameraImageFile" });
            cameraButton.SetBinding(ImageButton.CommandProperty, new Binding()
            {
                Source = MainListView,
                Path = "BindingContext." + nameof(SubmitViewModel.GotoImageCommand)
            });
            cameraButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

            iconGrid.Children.Add(cameraButton);

            // NA
            var naButton = new ImageButton()
            {
                Style = (Style)Application.Current.Resources["ButtonIconStyle"]
            };
            naButton.SetValue(Grid.ColumnProperty, 4);
            // The NA image is derived from NotApplicable by NAImageConverter, and tapping it runs
            // ChangeNACommand with the item.
            naButton.SetBinding(ImageButton.SourceProperty, new Binding()
            {
                Converter = (IValueConverter)Application.Current.Resources["NAImageConverter"],
                Path = "NotApplicable"
            }
            );
            naButton.SetBinding(ImageButton.CommandProperty, new Binding()
            {
                Source = MainListView,
                Path = "BindingContext." + nameof(SubmitViewModel.ChangeNACommand)
            });
            naButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            iconGrid.Children.Add(naButton);

            questionsGrid.Children.Add(iconGrid);
            stackLayout.Children.Add(questionsGrid);

            // Everything below the question row lives in this layout, which is shown only while
            // the item's IsExpanded is true.
            var expandedLayout = new StackLayout();
            expandedLayout.SetBinding(StackLayout.IsVisibleProperty, new Binding() { Path = "IsExpanded" });

            // Column 0 is Auto and takes the entry's requested width, the unit label fills the
            // Star space in column 1, and a fixed 40-unit column ends the row.
            var integerEntryGrid = new Grid
            {
                Style = (Style)Application.Current.Resources["NoPaddingCellGridStyle"]
            };

            var intEntryMainCol = new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Auto),
            };
            var intEntrySecondCol = new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star),
            };
            var intEntryThirdCol = new ColumnDefinition()
            {
                Width = new GridLength(40, GridUnitType.Absolute),
            };
            integerEntryGrid.ColumnDefinitions.Add(intEntryMainCol);
            integerEntryGrid.ColumnDefinitions.Add(intEntrySecondCol);
            integerEntryGrid.ColumnDefinitions.Add(intEntryThirdCol);

            // The numeric keyboard suggests digits and MaxLength stops input past 20 characters;
            // the text still passes through IntegerConverter before it reaches IntegerValue.
            var integerEntry = new Entry
            {
                Keyboard = Keyboard.Numeric,
                MaxLength = 20
            };
            var unfocusedBehavior = new EventToCommandBehavior();
            // nameof(Unfocused) yields the string "Unfocused", the event name that both the page
            // and the Entry define, and that name is what the behavior is given, so
            // EntryUnfocusedCommand is tied to the entry losing focus.
            unfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, nameof(Unfocused));
            unfocusedBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
            unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding
            {
                Source = MainListView,
                Path = "BindingContext." + nameof(SubmitViewModel.EntryUnfocusedCommand)
            });
            unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
            // With TwoWay mode, edits go back through IntegerConverter into IntegerValue, and item
            // values come forward through the same converter, so the converter has to handle both
            // directions.
            integerEntry.SetBinding(Entry.TextProperty,
                new Binding
                {
                    Converter = (IValueConverter)Application.Current.Resources["IntegerConverter"],
                    Path = "IntegerValue",
                    Mode = BindingMode.TwoWay
                });
            integerEntry.SetValue(Grid.ColumnProperty, 0);
            // IsEnabled comes from the page view model rather than the item, so IsControlEnabled
            // turns editing on or off for every integer cell at once.
            integerEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding
            {
                Source = MainListView,
                Path = "BindingContext." + nameof(SubmitViewModel.IsControlEnabled)
            });
            integerEntry.Behaviors.Add(unfocusedBehavior);
            // The item's ControlWidth sets the entry's requested width, and column 0, being Auto,
            // takes that width.
            integerEntry.SetBinding(VisualElement.WidthRequestProperty,
                new Binding
                {
                    Path = "ControlWidth"
                });
            integerEntryGrid.Children.Add(integerEntry);

            // The 10-unit left and top margins set the unit text apart from the entry and move it
            // down by the same amount.
            var measureLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 10, 0, 0)
            };
            measureLabel.SetValue(Grid.ColumnProperty, 1);
            measureLabel.SetBinding(Label.TextProperty, new Binding
            {
                Path = "UnitOfMeasure"
            }
            );
            integerEntryGrid.Children.Add(measureLabel);

            expandedLayout.Children.Add(integerEntryGrid);
            stackLayout.Children.Add(expandedLayout);
            cellGrid.Children.Add(stackLayout);

            frame.Content = cellGrid;

            #endregion

            // The frame becomes the ViewCell's View; the cell holds no other state, so each row's
            // look and behaviour come only from the bindings above.
            return new ViewCell
            {
                View = frame
            };
        }
    #endregion
	}
}
