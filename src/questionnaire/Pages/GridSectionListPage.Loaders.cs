using System;
using Xamarin.Forms;

namespace Questionnaire.Core.Pages
{
    // The template loaders InitializeComponent names, joined to the page's loaders: the item is SectionItemTemplate,
    // the right swipe is the Edit and Q/A loader, the left swipe the N/A button of GridSectionListPage.NASwipe.xaml.
    public partial class GridSectionListPage
    {
        /// <summary>
        /// Assigned in InitializeComponent. The item and swipe templates bind their commands and
        /// sizes through this list view, so it must be set before any cell loads.
        /// </summary>
        Syncfusion.ListView.XForms.SfListView MainListView;
        DataTemplate LeftSwipeTemplate;
        DataTemplate RightSwipeTemplate;

        /// <summary>
        /// parentValues holds the template, list view, list frame, root grid and page, in that
        /// order. root is the page that owns the loader.
        /// </summary>
        class TemplateLoader
        {
            public object[] parentValues;
            public GridSectionListPage root;
        }

        sealed class ItemTemplateLoader : TemplateLoader
        {
            internal object LoadDataTemplate() => new SectionItemTemplate(root).LoadDataTemplate();
        }

        sealed partial class RightSwipeTemplateLoader : TemplateLoader
        {
        }

        sealed class LeftSwipeTemplateLoader : TemplateLoader
        {
            internal object LoadDataTemplate()
            {
                var button = new Button { Text = "N/A", Style = (Style)root.FindStaticResource("SwipeButtonTextStyle") };
                // The command comes from the page view model through the list view's
                // BindingContext. The parameter is the swiped item itself.
                button.SetBinding(Button.CommandProperty, new Binding("BindingContext.ChangeNACommand", source: root.MainListView));
                button.SetBinding(Button.CommandParameterProperty, new Binding("."));
                var grid = new Grid { Style = (Style)root.FindStaticResource("SwipeCellGridStyle") };
                grid.Children.Add(new Grid { Style = (Style)root.FindStaticResource("SwipeCellGridStyle"), Children = { button } });
                return new StackLayout { Style = (Style)root.FindStaticResource("SwipeStackLayoutStyle"), Children = { grid } };
            }
        }

        // Moved from questionnaire/Pages/GridSectionListPage.SectionDetailNavigation.cs (the rest of that piece stays out).
        void ButtonNA_Clicked(Object sender, EventArgs e)
        {

        }
    }
}
