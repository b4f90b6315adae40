using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfImageEditor.XForms;
using Questionnaire.Core.ViewModels;
using Questionnaire.Core.Services;
using Questionnaire.Core.Models;
using Questionnaire.Core.Models.Database;
using Questionnaire.Core.DataAccessLayer;

namespace Questionnaire.Core.Pages
{
    public partial class QuestionSupplementPage : BasePage<QuestionSupplementViewModel>
    {
        private DataTemplate LoadDataTemplate()
        {
            DataTemplate template = new DataTemplate(() =>
            {
                StackLayout stackLayout = new StackLayout()
            {
                Style = FindStyle("SwipeStackLayoutStyle"),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center
            };

                Grid grid = new Grid()
                {
                    Style = FindStyle("SwipeCellGridStyle")
                };

                Grid editGrid = new Grid()
                {
                    Style = FindStyle("SwipeCellGridStyle")
                };

                Grid rightGrid = new Grid()
                {
                    Style = FindStyle("SwipeCellGridStyle")
                };

                Grid deleteGrid = new Grid()
                {
                    Style = FindStyle("SwipeCellGridStyle")
                };

                Button editButton = new Button()
                {
                    Text = "Edit",
                    Style = FindStyle("SwipeButtonTextStyle")
                };
                editButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.EditPdfCommand", source: PdfListView1));
                editButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                Button deleteButton = new Button()
                {
                    Text = "Delete",
                    Style = FindStyle("SwipeButtonTextStyle"),
                    BackgroundColor = Color.Red
                };
                deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeletePdfCommand", source: PdfListView1));
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                editGrid.Children.Add(editButton);
                grid.Children.Add(editGrid);
                stackLayout.Children.Add(grid);

                deleteGrid.Children.Add(deleteButton);
                rightGrid.Children.Add(deleteGrid);
                stackLayout.Children.Add(rightGrid);
                
                return stackLayout;
            });
            return template;
        }

        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return (Style)value;
            }
            return (Style)Application.Current.Resources[key];
        }
    }
}
