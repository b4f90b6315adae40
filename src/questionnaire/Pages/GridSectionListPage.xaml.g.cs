namespace Questionnaire.Core.Pages {
    using Xamarin.Forms;


    public partial class GridSectionListPage : Questionnaire.Core.Pages.BasePage<Questionnaire.Core.ViewModels.SectionListViewModel> {

        private sealed class SectionItemTemplate {
            private readonly GridSectionListPage page;

            internal SectionItemTemplate (GridSectionListPage page)
            {
                this.page = page;
            }

            internal object LoadDataTemplate ()
            {
                var container = new Xamarin.Forms.Grid();
                container.BackgroundColor = Xamarin.Forms.Color.White;

                var frame = new Xamarin.Forms.Frame();
                frame.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, new Xamarin.Forms.Binding("SectionItem.BackgroundColor", Xamarin.Forms.BindingMode.OneWay));
                frame.Margin = new Xamarin.Forms.Thickness(2);
                frame.BorderColor = Xamarin.Forms.Color.Gray;
                frame.CornerRadius = 0;
                frame.Padding = new Xamarin.Forms.Thickness(6, 6);

                var grid = new Xamarin.Forms.Grid();
                grid.Style = FindResource("NoPaddingCellGridStyle") as Xamarin.Forms.Style;
                grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(30) });

                var row = new Xamarin.Forms.RowDefinition();
                row.SetBinding(Xamarin.Forms.RowDefinition.HeightProperty, new Xamarin.Forms.Binding("BindingContext.RowHeight", source: page.MainListView));
                grid.RowDefinitions.Add(row);

                var nameLabel = new Xamarin.Forms.Label();
                Xamarin.Forms.Grid.SetColumn(nameLabel, 0);
                nameLabel.Style = FindResource("ItemLabelStyle") as Xamarin.Forms.Style;
                nameLabel.VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center;
                nameLabel.SetBinding(Xamarin.Forms.Label.FontSizeProperty, new Xamarin.Forms.Binding("BindingContext.TextFontSize", source: page.MainListView));
                nameLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding("SectionNameAndSuffix"));
                nameLabel.TextColor = Xamarin.Forms.Color.Black;
                grid.Children.Add(nameLabel);

                var errorLabel = new Xamarin.Forms.Label();
                Xamarin.Forms.Grid.SetColumn(errorLabel, 1);
                errorLabel.Style = FindResource("ItemLabelStyle") as Xamarin.Forms.Style;
                errorLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding("SectionItem.ErrorCount"));
                errorLabel.TextColor = Xamarin.Forms.Color.Red;
                errorLabel.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
                errorLabel.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Xamarin.Forms.Binding("SectionItem.ErrorCount", converter: FindResource("VisibilityByCountConverter") as Xamarin.Forms.IValueConverter));
                grid.Children.Add(errorLabel);

                frame.Content = grid;
                container.Children.Add(frame);
                return container;
            }

            private object FindResource (string key)
            {
                object value;
                if (page.Resources != null && page.Resources.TryGetValue(key, out value))
                    return value;
                if (Xamarin.Forms.Application.Current?.Resources != null && Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                return null;
            }
        }
    }
}
