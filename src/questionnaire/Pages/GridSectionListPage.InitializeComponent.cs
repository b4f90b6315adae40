/*
 * Builds the page's view tree in code: a header, a filter bar with a category combo box and a Hide
 * N/A switch, and a section list laid out as a grid, all bound by property name to the view model.
 * InitializeComponent registers the converters first, then builds the rows, wires list events to
 * commands and registers named elements in the page's name scope. SectionItemTemplate builds one
 * section cell that takes its row height and font size from the list view's binding context. Both
 * resource lookups check page resources before application resources.
 */
namespace Questionnaire.Core.Pages {
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Syncfusion.ListView.XForms;
    using Syncfusion.XForms.ComboBox;
    using Questionnaire.Core.Behaviors;
    using Questionnaire.Core.Converters;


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
                // The binding source is page.MainListView as read when the template is loaded, so
                // the list view must already be assigned by then. The row height then follows the
                // view model's RowHeight.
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
                // The count drives both the text and the visibility, so the converter decides from
                // the same value whether the red badge shows.
                errorLabel.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Xamarin.Forms.Binding("SectionItem.ErrorCount", converter: FindResource("VisibilityByCountConverter") as Xamarin.Forms.IValueConverter));
                grid.Children.Add(errorLabel);

                frame.Content = grid;
                container.Children.Add(frame);
                return container;
            }

            /// <summary>
            /// Returns null when neither dictionary has the key, so the "as" casts above then leave
            /// the Style or converter unset.
            /// </summary>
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

        /// <summary>
        /// The converters are put into Resources before any lookup, because FindStaticResource
        /// checks the page dictionary first.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "SFItemTappedConverter", new SFItemTappedEventArgsConverter() },
                { "SFItemDoubleTappedConverter", new SFItemDoubleTappedEventArgsConverter() },
                { "SFItemHoldingConverter", new SFItemHoldingEventArgsConverter() },
                { "SFListViewLoadedEventArgsConverter", new SFListViewLoadedEventArgsConverter() },
                { "VisibilityByCountConverter", new VisibilityByCountConverter() }
            };
            Title = "";

            var rootGrid = new Grid { Style = (Style)FindStaticResource("PageStyle") };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header: menu button, project name, action button
            var headerGrid = new Grid { Style = (Style)FindStaticResource("NoPaddingCellGridStyle") };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });

            var menuButton = new ImageButton
            {
                Style = (Style)FindStaticResource("ButtonIconStyle"),
                Source = "hamburgerblack.png"
            };
            menuButton.SetBinding(ImageButton.CommandProperty, "MenuCommand");
            headerGrid.Children.Add(menuButton, 0, 0);

            var projectLabel = new Label { Style = (Style)FindStaticResource("ProjectLabelStyle") };
            projectLabel.SetBinding(Label.TextProperty, "ProjectName");
            headerGrid.Children.Add(projectLabel, 1, 0);

            var rightButton = new ImageButton { Style = (Style)FindStaticResource("ButtonIconStyle") };
            headerGrid.Children.Add(rightButton, 2, 0);

            var headerFrame = new Frame
            {
                Style = (Style)FindStaticResource("HeaderFrameStyle"),
                Margin = new Thickness(0),
                Content = headerGrid
            };
            rootGrid.Children.Add(headerFrame, 0, 0);

            // Filter bar: category picker and "Hide N/A" switch
            var filterGrid = new Grid { Padding = new Thickness(10, 0, 10, 0) };
            filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var categoriesLabel = new Label
            {
                Text = "Categories",
                TextColor = Color.Blue,
                VerticalTextAlignment = TextAlignment.Center
            };
            filterGrid.Children.Add(categoriesLabel, 0, 0);

            var categoryComboBox = new SfComboBox
            {
                HeightRequest = 37,
                TextSize = 12,
                Margin = new Thickness(0)
            };
            categoryComboBox.SetBinding(SfComboBox.SelectedItemProperty, "SelectedCategory");
            categoryComboBox.SetBinding(SfComboBox.DataSourceProperty, "SectionCategories");
            filterGrid.Children.Add(categoryComboBox, 1, 0);

            var hideNaLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 5, 0, 0)
            };
            var hideNaLabel = new Label
            {
                Text = "Hide N/A",
                Style = (Style)FindStaticResource("LabelWithThemeStyle"),
                Margin = new Thickness(10, 5, 0, 0)
            };
            hideNaLayout.Children.Add(hideNaLabel);
            var hideNaSwitch = new Switch { OnColor = Color.Blue };
            hideNaSwitch.SetBinding(Switch.IsToggledProperty, "HideNAQuestion");
            hideNaLayout.Children.Add(hideNaSwitch);
            filterGrid.Children.Add(hideNaLayout, 2, 0);

            var filterFrame = new Frame
            {
                Style = (Style)FindStaticResource("ItemFrameStyle"),
                Content = filterGrid
            };
            rootGrid.Children.Add(filterFrame, 0, 1);

            // Section list
            var listFrame = new Frame
            {
                Style = (Style)FindStaticResource("ItemFrameStyle"),
                Padding = new Thickness(0)
            };

            MainListView = new SfListView
            {
                BackgroundColor = Color.LightGray,
                AutoFitMode = AutoFitMode.Height,
                AllowSwiping = true
            };
            MainListView.SetBinding(SfListView.ItemsSourceProperty, "ItemList");

            var itemTappedBehavior = new EventToCommandBehavior
            {
                EventArgsConverter = (IValueConverter)FindStaticResource("SFItemTappedConverter")
            };
            itemTappedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemTappedCommand");
            MainListView.Behaviors.Add(itemTappedBehavior);

            var itemHoldingBehavior = new EventToCommandBehavior
            {
                EventArgsConverter = (IValueConverter)FindStaticResource("SFItemHoldingConverter")
            };
            itemHoldingBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemHolding");
            itemHoldingBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemHoldingCommand");
            MainListView.Behaviors.Add(itemHoldingBehavior);

            var gridLayout = new GridLayout();
            gridLayout.SetBinding(GridLayout.SpanCountProperty, "NumberOfColumns");
            MainListView.LayoutManager = gridLayout;

            var itemTemplateLoader = new ItemTemplateLoader { root = this };
            var itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
            itemTemplateLoader.parentValues = new object[] { itemTemplate, MainListView, listFrame, rootGrid, this };
            MainListView.ItemTemplate = itemTemplate;

            var leftSwipeTemplateLoader = new LeftSwipeTemplateLoader { root = this };
            LeftSwipeTemplate = new DataTemplate(leftSwipeTemplateLoader.LoadDataTemplate);
            leftSwipeTemplateLoader.parentValues = new object[] { LeftSwipeTemplate, MainListView, listFrame, rootGrid, this };
            MainListView.LeftSwipeTemplate = LeftSwipeTemplate;

            var rightSwipeTemplateLoader = new RightSwipeTemplateLoader { root = this };
            RightSwipeTemplate = new DataTemplate(rightSwipeTemplateLoader.LoadDataTemplate);
            rightSwipeTemplateLoader.parentValues = new object[] { RightSwipeTemplate, MainListView, listFrame, rootGrid, this };
            MainListView.RightSwipeTemplate = RightSwipeTemplate;

            listFrame.Content = MainListView;
            rootGrid.Children.Add(listFrame, 0, 2);

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("MainListView", MainListView);
            if (MainListView.StyleId == null)
            {
                MainListView.StyleId = "MainListView";
            }
            nameScope.RegisterName("LeftSwipeTemplate", LeftSwipeTemplate);
            nameScope.RegisterName("RightSwipeTemplate", RightSwipeTemplate);

            Content = rootGrid;
        }

        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            // Unlike FindResource, the indexer here throws when the application dictionary lacks
            // the key. It gives null only when there is no current application.
            return Application.Current?.Resources[key];
        }
    }
}
