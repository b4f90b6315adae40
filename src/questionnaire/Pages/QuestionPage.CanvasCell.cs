/*
 * Builds in code the row template for a question list. Each row can show a section header and a
 * question line with a canvas button and a required-status icon. The constructor creates the view
 * model from the page's Navigation. LoadDataTemplate returns a DataTemplate whose factory builds a
 * new ViewCell for each row. Most controls bind to the row item's own properties, but the canvas
 * button takes its command from MainListView's binding context, so that context must hold
 * GotoCanvasCommand for the button to work.
 */
using System;
using Couchbase.Lite;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Questionnaire.Core.Helpers;
using Questionnaire.Core.Util;
using Questionnaire.Core.Views;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using SignaturePad.Forms;
using Questionnaire.Core.Pages;
using Newtonsoft.Json;
using Questionnaire.Core.CustomControls;
using Questionnaire.Core.Model.ScopeOfWorks;
using Questionnaire.Core.Model;
using Questionnaire.Core.Enums;
using Questionnaire.Core.ViewModels;
using Questionnaire.Core.Networking;
using Syncfusion.ListView.XForms.Helpers;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionPage : BasePage<QuestionViewModel>
    {
        public QuestionPage()
        {
            InitializeComponent();
            // One instance serves as both the page's binding context and its ViewModel property,
            // so the XAML bindings and the code-behind use the same state.
            BindingContext = ViewModel = new QuestionViewModel(Navigation) ;
        }
        
        private DataTemplate LoadDataTemplate()
        {
            // The factory runs again for every cell it creates, so each row gets its own controls
            // and nothing built here is shared between rows.
            return new DataTemplate(() => {
                 var Grid = new Grid
                {
                    Style = (Style)Application.Current.Resources["CellGridStyle"],
                    BackgroundColor = Color.White
                };
                var sfStackLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0)
                };
                //SECTION PARENT
                var SectionStack = new Grid
                {
                    Style = (Style)Application.Current.Resources["QuestionHeaderStyle"]
                };
                // The header shows only where the item's DisplaySectionHeader is true, and its
                // background comes from SectionNA through the SectionNABGColorConverter resource.
                SectionStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
                SectionStack.SetBinding(VisualElement.BackgroundColorProperty, new Binding()
                {
                    Converter = (Xamarin.Forms.IValueConverter)(Application.Current.Resources["SectionNABGColorConverter"]),
                    Path = "SectionNA"
                });

                // The first column is star-sized, so the header label in column 0 takes the width
                // left over after the two Auto columns.
                SectionStack.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });

                SectionStack.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

                SectionStack.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

                var SectionHeaderLabel = new Label
                {
                    Style = (Style)App.Current.Resources["HeaderLabelStyle"],
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0, 3, 0, 0)
                };

                Grid.SetColumn(SectionHeaderLabel, 0);
                SectionHeaderLabel.SetBinding(Label.TextProperty, "SectionHeader");

                SectionStack.Children.Add(SectionHeaderLabel);
                sfStackLayout.Children.Add(SectionStack);

                //Question Section
                var ItemFrame = new Frame
                {
                    Style = (Style)App.Current.Resources["ItemFrameStyle"]
                };
                // ShowSection is bound separately from DisplaySectionHeader, so a row can show its
                // header while its question frame is hidden.
                ItemFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSection"));

                var ItemStack = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.White
                };

                var GridItem = new Grid();

                Grid.SetColumn(GridItem, 0);
                GridItem.Padding = new Thickness(0);
                GridItem.Margin = new Thickness(0);
                // There are five columns: fixed widths of 30 and 8, then a star column for the
                // question text (column 2), then two Auto columns for the icons (columns 3 and 4).
                // The icons keep their own size and the text takes the remaining width.
                GridItem.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30") });
                GridItem.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("8") });
                GridItem.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                GridItem.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                GridItem.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

                var QuestionLabel = new Label()
                {
                    Style = (Style)App.Current.Resources["LabelWithThemeStyle"]
                };

                Grid.SetColumn(QuestionLabel, 2);
                QuestionLabel.SetBinding(Label.TextProperty, "Question");

                var CanvasImg = new ImageButton()
                {
                    Style = (Style)Application.Current.Resources["ButtonIconStyle"]
                };
                Grid.SetColumn(CanvasImg, 3);
                CanvasImg.SetBinding(ImageButton.SourceProperty, "CanvasImageFile");
                // Inside a cell the binding context is the row item, so the command is read from
                // the list view's BindingContext instead. The "." parameter then passes the whole
                // row item to GotoCanvasCommand.
                CanvasImg.SetBinding(ImageButton.CommandProperty, new Binding
                {
                    Source = MainListView,
                    Path = "BindingContext.GotoCanvasCommand"
                });
                CanvasImg.SetBinding(ImageButton.CommandParameterProperty, new Binding("."));

                var requiredBtn = new ImageButton()
                {
                    Style = (Style)Application.Current.Resources["ButtonIconStyle"]
                };
                // The icon image comes from the RequiredControlIconConverter resource applied to
                // Incomplete, and the button is visible only where Mandatory is true.
                requiredBtn.SetBinding(ImageButton.SourceProperty, new Binding()
                {
                    Converter = (Xamarin.Forms.IValueConverter)(Application.Current.Resources["RequiredControlIconConverter"]),
                    Path = "Incomplete"
                });

                requiredBtn.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mandatory"));
                Grid.SetColumn(requiredBtn, 4);

                GridItem.Children.Add(QuestionLabel);
                GridItem.Children.Add(CanvasImg);
                GridItem.Children.Add(requiredBtn);

                ItemStack.Children.Add(GridItem);
                ItemFrame.Content = ItemStack;
                sfStackLayout.Children.Add(ItemFrame);
                // The header grid is added to the stack before the question frame, so the header
                // always sits above the question.
                Grid.Children.Add(sfStackLayout);

                return new ViewCell
                {
                    View = Grid
                };

            });
        }
    }
}
