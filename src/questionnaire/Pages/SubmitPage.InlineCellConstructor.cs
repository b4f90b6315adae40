/*
 * Builds the submit page's list rows in code rather than XAML. Each item becomes a ViewCell
 * holding a frame with an optional section header, the bold question text and a row of five icon
 * buttons. Text, visibility and icons bind to the row item's own properties. Button commands bind
 * through MainListView's BindingContext, so a tap runs a command on the list's context with the
 * tapped item as parameter. The template is attached in the constructor after InitializeComponent,
 * because it relies on named elements and resources that the XAML creates.
 */
using Newtonsoft.Json.Linq;
using Questionnaire.Core.Helpers;
using Questionnaire.Core.Models;
using Questionnaire.Core.Services;
using Questionnaire.Core.ViewModels;
using Syncfusion.ListView.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmitPage : BasePage<SubmitViewModel>
    {
        public SubmitPage()
        {
            // This must run first: ListViewItemTemplate, MainListView and the styles and converter
            // read from Resources below are set up by the XAML it loads.
            InitializeComponent();
            // LoadTemplate is a factory delegate, so every call builds a new, unshared tree of
            // views for one cell.
            this.ListViewItemTemplate.LoadTemplate = () =>
            {
                Frame frame = new Frame() { Style = (Style)this.Resources["ItemFrameStyle"] };
                // The frame's padding follows FrameBorderWidth and its background follows
                // FrameBorderColor, while the inner grid is painted white. The coloured strip left
                // around the grid therefore acts as a border whose colour and thickness come from
                // the item.
                frame.SetBinding(Layout.PaddingProperty, "FrameBorderWidth");
                frame.SetBinding(BackgroundColorProperty, "FrameBorderColor");
                var cellGrid = new Grid() { Style = (Style)Resources["CellGridStyle"], BackgroundColor = Color.White };

                var cellStackLayout = new StackLayout();
                cellStackLayout.VerticalOptions = LayoutOptions.Start;

                var stackDipslayHeader = new StackLayout();
                // The header block is shown or hidden per item by DisplaySectionHeader.
                stackDipslayHeader.SetBinding(IsVisibleProperty, "DisplaySectionHeader");
                stackDipslayHeader.Style = (Style)Resources["QuestionHeaderStyle"];
                var sectionHeaderLabel = new Label() { };
                sectionHeaderLabel.SetBinding(Label.TextProperty, "SectionHeader");
                sectionHeaderLabel.Style = (Style)Resources["HeaderLabelStyle"];
                stackDipslayHeader.Children.Add(sectionHeaderLabel);
                cellStackLayout.Children.Add(stackDipslayHeader);


                var mainGridLayout = new Grid() { Style = (Style)Resources["NoPaddingCellGridStyle"] };
                // The star column takes all width left after the Auto column has sized itself to
                // the buttons.
                mainGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                mainGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                var questionLabel = new Label();
                Grid.SetColumn(questionLabel, 0);
                questionLabel.SetBinding(Label.TextProperty, "Question");
                // FontAttributesConverter turns the string "Bold" into FontAttributes.Bold, the
                // same conversion XAML applies to an attribute value.
                questionLabel.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("Bold"));
                mainGridLayout.Children.Add(questionLabel);

                var buttonGridLayout = new Grid() { Style = (Style)Resources["NoPaddingCellGridStyle"] };
                Grid.SetColumn(buttonGridLayout, 1);
                buttonGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                buttonGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                buttonGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                buttonGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                buttonGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // There are five Auto columns, indexed 0 to 4, one for each button added below.
                // The single row has a fixed height of 26 units.
                buttonGridLayout.RowDefinitions.Add( new RowDefinition { Height = new GridLength(26) });
                
                var naButton = new ImageButton { Source = "NA.png" };
                Grid.SetColumn(naButton, 0);
                // This icon has no command bound, so it only shows, when NotApplicable is true.
                naButton.SetBinding(IsVisibleProperty, "NotApplicable");
                naButton.Style = (Style)Resources["ButtonIconStyle"];
                buttonGridLayout.Children.Add(naButton);

                var naIndicatorButton = new ImageButton();
                Grid.SetColumn(naIndicatorButton, 1);
                naIndicatorButton.SetBinding(ImageButton.SourceProperty, "FailedImageFile");
                naIndicatorButton.Style = (Style)Resources["ButtonIconStyle"];
                // The command binds to MainListView's BindingContext rather than the cell's. An
                // empty Binding() has no path, so the parameter is the cell's whole
                // BindingContext, which is the row item itself.
                naIndicatorButton.SetBinding(ImageButton.CommandProperty, new Binding { Source = MainListView, Path = "BindingContext.GotoFailedReasonCommand" });
                naIndicatorButton.SetBinding(ImageButton.CommandParameterProperty, new Binding());
                buttonGridLayout.Children.Add(naIndicatorButton);

                var noteIndicatorButton = new ImageButton();
                Grid.SetColumn(noteIndicatorButton, 2);
                noteIndicatorButton.SetBinding(ImageButton.SourceProperty, "NoteImageFile");
                noteIndicatorButton.Style = (Style)Resources["ButtonIconStyle"];
                // This follows the same pattern as the previous button: the icon comes from the
                // item's NoteImageFile, and the command comes from MainListView's BindingContext
                // with the item as parameter.
                noteIndicatorButton.SetBinding(ImageButton.CommandProperty, new Binding { Source = MainListView, Path = "BindingContext.GotoNotesCommand" });
                noteIndicatorButton.SetBinding(ImageButton.CommandParameterProperty, new Binding());
                buttonGridLayout.Children.Add(noteIndicatorButton);

                var imageCountIndicatorButton = new ImageButton();
                Grid.SetColumn(imageCountIndicatorButton, 3);
                imageCountIndicatorButton.SetBinding(ImageButton.SourceProperty, "CameraImageFile");
                imageCountIndicatorButton.Style = (Style)Resources["ButtonIconStyle"];
                imageCountIndicatorButton.SetBinding(ImageButton.CommandProperty, new Binding { Source = MainListView, Path = "BindingContext.GotoImageCommand" });
                imageCountIndicatorButton.SetBinding(ImageButton.CommandParameterProperty, new Binding());
                buttonGridLayout.Children.Add(imageCountIndicatorButton);

                var imageAddButton = new ImageButton();
                Grid.SetColumn(imageAddButton, 4);
                // The icon is not a fixed property. NAImageConverter derives it from
                // NotApplicable, so it changes as that value changes.
                imageAddButton.SetBinding(ImageButton.SourceProperty, new Binding { Converter = (IValueConverter)Resources["NAImageConverter"], Path = "NotApplicable" });
                imageAddButton.Style = (Style)Resources["ButtonIconStyle"];
                imageAddButton.SetBinding(ImageButton.CommandProperty, new Binding { Source = MainListView, Path = "BindingContext.ChangeNACommand" });
                imageAddButton.SetBinding(ImageButton.CommandParameterProperty, new Binding());
                buttonGridLayout.Children.Add(imageAddButton);
                
                // buttonGridLayout already has column 1 from Grid.SetColumn above, which places it
                // beside the question label.
                mainGridLayout.Children.Add(buttonGridLayout);
                cellStackLayout.Children.Add(mainGridLayout);
                cellGrid.Children.Add(cellStackLayout);
                //Add Grid in Frame for Border
                frame.Content = cellGrid;

                //Return ViewCell
                return new ViewCell { View = frame };
            };


        }
    }
}
