namespace Questionnaire.Core.Pages
{
    using System;
    using Autofac;
    using EpicCreations.AutofacResolutionAttributes;
    using MetaMedia.Interface;
    using Newtonsoft.Json;
    using questionnaire.CloudServices;
    using questionnaire.DependencyInject;
    using questionnaire.Helpers;
    using questionnaire.Helpers.Sqlite;
    using questionnaire.Interface;
    using Questionnaire.Core.ViewModels;
    using Syncfusion.DataSource.Extensions;
    using Syncfusion.ListView.XForms;
    using Syncfusion.SfListView.XForms;
    using Syncfusion.Windows.Tools;
    using Xamarin.Forms;
    using Task = System.Threading.Tasks.Task;


    public partial class QuestionSupplementPage : BasePage<QuestionSupplementViewModel>
    {
        private readonly IResolutionProvider _resolutionProvider;

        public QuestionSupplementPage()
        {
            InitializeComponent();

            _resolutionProvider = ResolutionMap.GetResolutionProviderExistingContainer(this.GetHashCode().ToString());
            ResolutionAttribute.AddResolutionToInstance(_resolutionProvider, this);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.IsOverlay = false;
            await lv_questionSupplement.RefreshItemSource();
        }

        // Swipe template of the photo list: an Edit and a Delete button bound to the page model's photo commands.
        private View CreatePhotoSwipeTemplate()
        {
            var swipeLayout = new StackLayout
            {
                Style = FindStyle("SwipeStackLayoutStyle"),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center
            };

            var editCellGrid = new Grid { Style = FindStyle("SwipeCellGridStyle") };
            var editInnerGrid = new Grid { Style = FindStyle("SwipeCellGridStyle") };
            var editButton = new Button
            {
                Text = "Edit",
                Style = FindStyle("SwipeButtonTextStyle")
            };
            editButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.EditPhotoCommand", source: ImageListView1));
            editButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            editInnerGrid.Children.Add(editButton);
            editCellGrid.Children.Add(editInnerGrid);
            swipeLayout.Children.Add(editCellGrid);

            var deleteCellGrid = new Grid { Style = FindStyle("SwipeCellGridStyle") };
            var deleteInnerGrid = new Grid { Style = FindStyle("SwipeCellGridStyle") };
            var deleteButton = new Button
            {
                Text = "Delete",
                Style = FindStyle("SwipeButtonTextStyle"),
                BackgroundColor = Color.Red
            };
            deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeletePhotoCommand", source: ImageListView1));
            deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            deleteInnerGrid.Children.Add(deleteButton);
            deleteCellGrid.Children.Add(deleteInnerGrid);
            swipeLayout.Children.Add(deleteCellGrid);

            return swipeLayout;
        }

        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var pageValue))
            {
                return pageValue as Style;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue as Style;
            }

            return null;
        }
    }
}
