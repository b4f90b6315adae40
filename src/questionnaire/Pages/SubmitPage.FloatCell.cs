/*
 * Builds in code the list cell that the submit page uses for a question answered with a
 * floating-point number. The cell is a frame holding a section header that can be hidden, then a
 * row with the bold question text and an icon strip, then an answer row with a numeric entry and
 * its unit of measure. Display values bind to the row's item. Every command binds through
 * MainListView's BindingContext to the page's view model and receives the row item itself as its
 * parameter.
 */
using Questionnaire.Core.Behaviors;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
namespace Questionnaire.Core.Pages
{
    public partial class SubmitPage : BasePage<Core.ViewModels.SubmitViewModel>
    {
        /// <summary>
        /// Each call builds a new, unshared element tree and returns the ViewCell typed as object.
        /// Styles and converters are read from Application.Current.Resources by key; because of the
        /// `as` casts, a resource of the wrong type becomes null.
        /// </summary>
        private object LoadDataTemplate()
        {
            var frame = new Frame()
            {
                Style = Application.Current.Resources["ItemFrameStyle"] as Style
            };
            // The frame's padding and background together draw the cell border: the coloured
            // background shows only in the padding band around the white grid. A FrameBorderWidth
            // of 2, for example, gives a 2-unit coloured edge.
            frame.SetBinding(Frame.PaddingProperty, new Binding("FrameBorderWidth"));
            frame.SetBinding(Frame.BackgroundColorProperty, new Binding("FrameBorderColor"));

            var cell = new ViewCell();
            var grid = new Grid()
            {
                Style = Application.Current.Resources["CellGridStyle"] as Style
            };
            // The white grid covers the frame everywhere except the padding, so the border colour
            // does not bleed into the content.
            grid.SetValue(Grid.BackgroundColorProperty, Color.White);

            var mainStack = new StackLayout();
            mainStack.SetValue(Grid.VerticalOptionsProperty, LayoutOptions.Fill);

            var sectionGrid = new StackLayout();
            // The header block is shown only for items whose DisplaySectionHeader is true. Other
            // rows collapse it and start at the question line.
            sectionGrid.SetBinding(Grid.IsVisibleProperty, "DisplaySectionHeader");
            sectionGrid.Style = Application.Current.Resources["QuestionHeaderStyle"] as Style;

            var sectionLabel = new Label()
            {
                Style = Application.Current.Resources["HeaderLabelStyle"] as Style,
            };
            sectionLabel.SetBinding(Label.TextProperty, "SectionHeader");

            sectionGrid.Children.Add(sectionLabel);
            mainStack.Children.Add(sectionGrid);

            var nonPaddingGrid = new Grid()
            {
                Style = Application.Current.Resources["NoPaddingCellGridStyle"] as Style
            };

            // The star column lets the question text take all the width the Auto column leaves.
            // The Auto column is sized to the icon strip placed in it below.
            nonPaddingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            nonPaddingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

            var ControlSpecs = new Label();
            ControlSpecs.SetValue(Grid.ColumnProperty, 0);
            ControlSpecs.SetBinding(Label.TextProperty, "Question");
            ControlSpecs.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("Bold"));

            var tapGestureRecognizerQuestionLabelCommand = new TapGestureRecognizer();
            // The source is MainListView, so the path reaches the page's view model rather than
            // the row item. The "." parameter then hands the tapped row's item to the command.
            // Every button below uses the same pattern.
            tapGestureRecognizerQuestionLabelCommand.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.QuestionLabelCommand", source: MainListView));
            tapGestureRecognizerQuestionLabelCommand.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            ControlSpecs.GestureRecognizers.Add(tapGestureRecognizerQuestionLabelCommand);
            nonPaddingGrid.Children.Add(ControlSpecs);

            var nonPaddingGridMiddle = new Grid()
            {
                Style = Application.Current.Resources["NoPaddingCellGridStyle"] as Style
            };
            // The icon strip sits in the outer grid's Auto column. It has five Auto columns, one
            // per icon in order, inside a single row fixed at 26 units high.
            nonPaddingGridMiddle.SetValue(Grid.ColumnProperty, 1);
            nonPaddingGridMiddle.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            nonPaddingGridMiddle.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            nonPaddingGridMiddle.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            nonPaddingGridMiddle.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            nonPaddingGridMiddle.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            nonPaddingGridMiddle.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("26") });

            var notRequiredImageButton = new ImageButton();
            notRequiredImageButton.SetValue(Grid.ColumnProperty, 0);
            // The icon image is chosen by RequiredControlIconConverter from Incomplete. The icon
            // is visible only when Mandatory is true. No command is bound, so tapping it runs
            // nothing from this code.
            notRequiredImageButton.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete") { Converter = Application.Current.Resources["RequiredControlIconConverter"] as IValueConverter });
            notRequiredImageButton.Style = Application.Current.Resources["ButtonIconStyle"] as Style;
            notRequiredImageButton.SetBinding(IsVisibleProperty, new Binding("Mandatory"));

            nonPaddingGridMiddle.Children.Add(notRequiredImageButton);

            var failedImageButton = new ImageButton();
            failedImageButton.SetValue(Grid.ColumnProperty, 1);
            // The failed, note and camera icons take their image file names straight from the
            // item. Their commands are resolved on the page view model.
            failedImageButton.SetBinding(ImageButton.SourceProperty, new Binding("FailedImageFile"));
            failedImageButton.Style = Application.Current.Resources["ButtonIconStyle"] as Style;

            failedImageButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoFailedReasonCommand", source: MainListView));
            failedImageButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

            nonPaddingGridMiddle.Children.Add(failedImageButton);

            var noteImageButton = new ImageButton();
            noteImageButton.SetValue(Grid.ColumnProperty, 2);
            noteImageButton.SetBinding(ImageButton.SourceProperty, new Binding("NoteImageFile"));
            noteImageButton.Style = Application.Current.Resources["ButtonIconStyle"] as Style;
            noteImageButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoNotesCommand", source: MainListView));
            noteImageButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

            nonPaddingGridMiddle.Children.Add(noteImageButton);

            var cameraImageButton = new ImageButton();
            cameraImageButton.SetValue(Grid.ColumnProperty, 3);
            cameraImageButton.SetBinding(ImageButton.SourceProperty, new Binding("CameraImageFile"));
            cameraImageButton.Style = Application.Current.Resources["ButtonIconStyle"] as Style;
            cameraImageButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.GotoImageCommand", source: MainListView));
            cameraImageButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

            nonPaddingGridMiddle.Children.Add(cameraImageButton);

            var naImageButton = new ImageButton();
            naImageButton.SetValue(Grid.ColumnProperty, 4);
            // NAImageConverter turns NotApplicable into the NA icon's image, and tapping it sends
            // the row item to ChangeNACommand.
            naImageButton.SetBinding(ImageButton.SourceProperty, new Binding("NotApplicable") { Converter = Application.Current.Resources["NAImageConverter"] as IValueConverter });
            naImageButton.Style = Application.Current.Resources["ButtonIconStyle"] as Style;
            naImageButton.SetBinding(ImageButton.CommandProperty, new Binding("BindingContext.ChangeNACommand", source: MainListView));
            naImageButton.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));
            nonPaddingGridMiddle.Children.Add(naImageButton);

            nonPaddingGrid.Children.Add(nonPaddingGridMiddle);

            mainStack.Children.Add(nonPaddingGrid);

            var uomGrid = new StackLayout();
            // The answer row is shown only while the item's IsExpanded is true. A collapsed row
            // shows just the header and the question line.
            uomGrid.SetBinding(Grid.IsVisibleProperty, "IsExpanded");

            var uomGridStyle = new Grid()
            {
                Style = Application.Current.Resources["NoPaddingCellGridStyle"] as Style
            };

            // Column widths: the entry takes its own width, the unit label fills the rest, and a
            // fixed 40-unit strip stays at the right edge.
            uomGridStyle.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            uomGridStyle.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            uomGridStyle.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("40") });

            var entryNumber = new Entry();
            entryNumber.SetValue(Grid.ColumnProperty, 0);
            // The binding is TwoWay, so text typed into the entry goes back through FloatConverter
            // into FloatValue. Changes to FloatValue are shown back through the same converter.
            entryNumber.SetBinding(Entry.TextProperty, new Binding("FloatValue", converter: Application.Current.Resources["FloatConverter"] as IValueConverter, mode: BindingMode.TwoWay));
            entryNumber.SetValue(Entry.KeyboardProperty, new KeyboardTypeConverter().ConvertFromInvariantString("Numeric"));
            // Input is capped at 20 characters. The Numeric keyboard only changes the on-screen
            // keyboard; parsing is left to FloatConverter.
            entryNumber.SetValue(Entry.MaxLengthProperty, 20);
            entryNumber.SetBinding(Entry.WidthRequestProperty, new Binding("ControlWidth"));

            // Enabled state comes from the page view model, so every row's entry is enabled or
            // disabled together.
            entryNumber.SetBinding(Entry.IsEnabledProperty, new Binding("BindingContext.IsControlEnabled", source: MainListView));

            // When the entry loses focus, the behavior raises EntryUnfocusedCommand on the page
            // view model, with the row item bound as the command parameter.
            var unfocusedEvent = new EventToCommandBehavior();
            unfocusedEvent.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
            unfocusedEvent.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
            unfocusedEvent.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.EntryUnfocusedCommand", source: MainListView));
            unfocusedEvent.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));

            entryNumber.Behaviors.Add(unfocusedEvent);

            uomGridStyle.Children.Add(entryNumber);

            var labelUom = new Label();
            labelUom.SetValue(Grid.ColumnProperty, 1);
            labelUom.SetBinding(Label.TextProperty, new Binding("UnitOfMeasure"));
            labelUom.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("Bold"));
            // The 10-unit left and top margin separates the unit text from the entry and lowers it
            // toward the entry's text line.
            labelUom.SetValue(View.MarginProperty, new Thickness(10,10,0,0));

            uomGridStyle.Children.Add(labelUom);

            uomGrid.Children.Add(uomGridStyle);

            mainStack.Children.Add(uomGrid);

            grid.Children.Add(mainStack);

            // The nesting order is cell, frame, white grid, then the vertical stack. The frame has
            // to be outermost for the padding border to surround everything.
            frame.Content = grid;

            cell.View = frame;

            return cell;
        }
    }
}
