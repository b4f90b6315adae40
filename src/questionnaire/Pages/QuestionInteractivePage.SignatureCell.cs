/*
 * Builds the list cell for a signature question: a framed grid with an optional section header, a
 * row holding the question text and a required-state icon, and an expandable area that shows the
 * stored image above four action buttons. Every element binds to properties of the item the cell
 * shows. The question tap and the buttons reach their commands through MainListView's
 * BindingContext and pass the item itself as the command parameter. Styles and the image converter
 * come from the page's Resources, while the required-icon converter comes from application
 * resources.
 */
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.ViewModels;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionInteractivePage : BasePage<QuestionInteractiveViewModel>
    {
        /// <summary>
        /// Returns a template rather than a view, so each time the template creates content the
        /// lambda runs again and builds a separate set of controls. Resources and MainListView are
        /// read inside the lambda, so they must be ready when the list creates its cells.
        /// </summary>
        DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {

                //STACK
                var stackLay = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.Fill
                };

                //LABEL
                var labelLay = new Label()
                {
                    Style = (Style)this.Resources["HeaderLabelStyle"]
                };

                // Plain binding paths like this resolve against the cell's BindingContext, which
                // is the list item.
                labelLay.SetBinding(Label.TextProperty, "SectionHeader");

                //Frame
                var frame = new Frame()
                {
                    Style = (Style)this.Resources["ItemFrameStyle"]
                };

                // The white grid sits inside the frame. The frame's background therefore shows
                // only in the padding, so FrameBorderWidth acts as the border thickness and
                // FrameBorderColor as the border colour.
                frame.SetBinding(Frame.PaddingProperty, "FrameBorderWidth");
                frame.SetBinding(Frame.BackgroundColorProperty, "FrameBorderColor");

                //DATAGRID
                var dataGrid = new Grid
                {
                    Style = (Style)this.Resources["CellGridStyle"],
                    BackgroundColor = Color.White
                };

                //STACK
                var innerStackLay = new StackLayout()
                {
                    Style = (Style)this.Resources["QuestionHeaderStyle"]
                };

                // The header label is hidden, along with its wrapper, whenever
                // DisplaySectionHeader is false.
                innerStackLay.SetBinding(VisualElement.IsVisibleProperty, "DisplaySectionHeader");
                innerStackLay.Children.Add(labelLay);

                var dataGridResizablexMaster = new Grid
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                // The star column gives the question text all width left over after the Auto
                // column holding the icon is sized to its content.
                dataGridResizablexMaster.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                dataGridResizablexMaster.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                dataGridResizablexMaster.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

                //QUESTION
                var question = new Label()
                {
                    Style = (Style)this.Resources["LabelWithThemeStyle"]
                };
                question.SetValue(Grid.ColumnProperty, 0);
                question.SetBinding(Label.TextProperty, "Question");
                var questionTap = new TapGestureRecognizer();
                // The cell's own context is the item, not the page view model, so the command is
                // looked up through the list view's BindingContext instead.
                questionTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding { Source = this.MainListView, Path = "BindingContext.QuestionLabelCommand" });
                // The "." path passes the whole item, so the command knows which question was
                // tapped.
                questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                question.GestureRecognizers.Add(questionTap);
                dataGridResizablexMaster.Children.Add(question);

                //REQUIRED ICON
                var imgbtnRequired = new ImageButton();
                imgbtnRequired.SetValue(Grid.ColumnProperty, 1);
                // The icon source is derived from Incomplete by the converter, so it changes as
                // the item's completion state changes.
                imgbtnRequired.SetBinding(ImageButton.SourceProperty, new Binding("Incomplete", converter: Application.Current.Resources["RequiredControlIconConverter"] as IValueConverter));

                imgbtnRequired.Style = (Style)this.Resources["ButtonIconStyle"];
                // The icon appears only for items whose RequiredSTO is true.
                imgbtnRequired.SetBinding(VisualElement.IsVisibleProperty, "RequiredSTO");
                dataGridResizablexMaster.Children.Add(imgbtnRequired);

                stackLay.Children.Add(innerStackLay);
                stackLay.Children.Add(dataGridResizablexMaster);

                //Stack For Content
                var innerStackLayContent = new StackLayout();
                // Only this part collapses with IsExpanded; the header and the question row stay
                // visible.
                innerStackLayContent.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");

                //Image
                var imgByteArray = new Image();
                // The binding is OneWay, so the image only displays BinaryValue after conversion
                // and never writes back to it.
                imgByteArray.SetBinding(Image.SourceProperty, new Binding("BinaryValue", BindingMode.OneWay, converter: (IValueConverter)this.Resources["ByteArrayToImageSource"]));
                imgByteArray.HorizontalOptions = LayoutOptions.Start;
                // With AspectFit the image is scaled to fit the 120 by 90 box without cropping.
                // For example, a 600 by 300 image scales by the smaller ratio, 0.2, and shows as
                // 120 by 60.
                imgByteArray.HeightRequest = 90;
                imgByteArray.WidthRequest = 120;
                imgByteArray.Aspect = Aspect.AspectFit;
                imgByteArray.BackgroundColor = Color.White;

                var innerStackLayImage = new StackLayout()
                {
                    Padding = new Thickness(0, 5, 0, 5)
                };
                innerStackLayImage.Children.Add(imgByteArray);
                innerStackLayContent.Children.Add(innerStackLayImage);

                //Buttons

                var btnClearSignature = new Button()
                {
                    Style = (Style)this.Resources["ButtonStyle"],
                    Text = "Clear",
                    WidthRequest = 150
                };

                // Like the question tap, the command is taken from the list view's context, and
                // the item is passed as its parameter.
                btnClearSignature.SetBinding(Button.CommandProperty,
                    new Binding { Source = this.MainListView, Path = "BindingContext.ClearSignatureCommand" });
                btnClearSignature.SetBinding(Button.CommandParameterProperty, new Binding("."));

                // All four buttons go into this one container in the order Clear, Upload Image,
                // Capture Image, Sign Digitally.
                var innerStackLayButtonClear = new WrapLayout();
                innerStackLayButtonClear.Children.Add(btnClearSignature);


                var btnUploadSignature = new Button()
                {
                    Style = (Style)this.Resources["ButtonStyle"],
                    Text = "Upload Image",
                    WidthRequest = 150
                };

                btnUploadSignature.SetBinding(Button.CommandProperty,
                    new Binding { Source = this.MainListView, Path = "BindingContext.UploadSignatureCommand" });
                btnUploadSignature.SetBinding(Button.CommandParameterProperty, new Binding("."));

                innerStackLayButtonClear.Children.Add(btnUploadSignature);

                var btnTakeSignature = new Button()
                {
                    Style = (Style)this.Resources["ButtonStyle"],
                    Text = "Capture Image",
                    WidthRequest = 150
                };

                // The capture, upload and clear buttons each call a separate view model command
                // but receive the same item.
                btnTakeSignature.SetBinding(Button.CommandProperty, new Binding { Source = this.MainListView, Path = "BindingContext.TakeSignatureCommand" });
                btnTakeSignature.SetBinding(Button.CommandParameterProperty, new Binding("."));
                innerStackLayButtonClear.Children.Add(btnTakeSignature);

                var btnSign = new Button()
                {
                    Style = (Style)this.Resources["ButtonStyle"],
                    Text = "Sign Digitally",
                    WidthRequest = 150
                };

                // The digital signing command receives the item as well, in the same way as the
                // other three buttons.
                btnSign.SetBinding(Button.CommandProperty, new Binding { Source = this.MainListView, Path = "BindingContext.SignDigitalSignatureCommand" });
                btnSign.SetBinding(Button.CommandParameterProperty, new Binding("."));
                innerStackLayButtonClear.Children.Add(btnSign);

                innerStackLayContent.Children.Add(innerStackLayButtonClear);

                stackLay.Children.Add(innerStackLayContent);

                dataGrid.Children.Add(stackLay);

                // The grid is set as the frame's content last, after the whole tree below it has
                // been filled in.
                frame.Content = dataGrid;

                // The frame is the cell's root view, so its bound padding and colour form the
                // outer edge of each row.
                var viewcell = new ViewCell { View = frame };

                return viewcell;
            });

        }
    }
}
