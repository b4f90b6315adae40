/*
 * Builds a Xamarin.Forms page that lists projects in a Syncfusion list and messages in a second
 * list, all backed by a ProjectViewModel. The constructor installs a code-built cell template on
 * the main list and hands both lists to the view model, while each appearance may trigger a data
 * load through the view model's session. Nested loader classes let a caller pull a template's
 * content from the page's builders through a shared root reference. Styles come from the page
 * resources, and FindStyle falls back to application resources.
 */
using Xamarin.Forms;
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
	public partial class ProjectPage : BasePage<ProjectViewModel>
	{
        public ProjectPage() : base(new ProjectViewModel()) {
            InitializeComponent();
            // The Func overload of DataTemplate makes CreateProjectItemCell run for each realized
            // item, so every row gets its own cell. It is assigned after InitializeComponent, the
            // same order as the view model's Init call that receives both list references.
            MainListView.ItemTemplate = new DataTemplate(CreateProjectItemCell);
            ViewModel.Init(MainListView, MessageList);
        }

        ImageButton clickToShowPopup;
        ListView MessageList;
        Syncfusion.ListView.XForms.SfListView MainListView;
        DataTemplate RightSwipeTemplate;
        DataTemplate LeftSwipeTemplate;

        /// <summary>
        /// Runs on every appearance, not just the first, so the session flag is what decides
        /// whether a load happens again.
        /// </summary>
        protected override void OnAppearing() {
            base.OnAppearing();
            if (ViewModel.Session.CanLoadProjectData)
                ViewModel.FirstTimeLogin(true);
        }

        // The template loaders InitializeComponent names, joined to the page's template builders.
        abstract class TemplateLoader
        {
            /// <summary>
            /// Each loader reads its builders through root, which must be set before
            /// LoadDataTemplate is called.
            /// </summary>
            public object[] parentValues;
            public ProjectPage root;
            public abstract object LoadDataTemplate();
        }

        sealed class MessageItemTemplate : TemplateLoader
        {
            /// <summary>
            /// CreateContent runs the template's factory once, returning a new ViewCell rather than
            /// the template itself.
            /// </summary>
            public override object LoadDataTemplate() => root.CreateMessageItemTemplate().CreateContent();
        }

        sealed class ProjectItemTemplate : TemplateLoader
        {
            /// <summary>
            /// Returns the cell directly, with no DataTemplate wrapper.
            /// </summary>
            public override object LoadDataTemplate() => root.CreateProjectItemCell();
        }

        sealed class RightSwipeItemTemplate : TemplateLoader
        {
            public override object LoadDataTemplate() => root.CreateCancelSwipeTemplate().CreateContent();
        }

        sealed class LeftSwipeItemTemplate : TemplateLoader
        {
            public override object LoadDataTemplate() => root.GetSwipeStackLayoutTemplate();
        }

        /// <summary>
        /// Two auto-height rows stack an optional group header above the project item. The
        /// Resources indexer reads only the page dictionary, unlike FindStyle, which also checks
        /// the application.
        /// </summary>
        ViewCell CreateProjectItemCell() {
            var grid = new Grid { Style = (Style)Resources["CellGridStyle"] };
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

            var headerFrame = new Frame { Style = (Style)Resources["HeaderFrameStyle"] };
            Grid.SetRow(headerFrame, 0);
            // Each item decides through its own GroupHeaderVisible value whether it shows the
            // section header above it.
            headerFrame.SetBinding(VisualElement.IsVisibleProperty, "GroupHeaderVisible");

            var headerLabel = new Label { Style = (Style)Resources["HeaderLabelStyle"] };
            headerLabel.SetBinding(Label.TextProperty, "SectionHeader");
            // The source is the list, not the item, so every header takes its font size from the
            // list's BindingContext and resizes together.
            headerLabel.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextFontSize", source: MainListView));
            headerFrame.Content = headerLabel;
            grid.Children.Add(headerFrame);

            var frame = new Frame { Style = (Style)Resources["ItemFrameStyle"] };
            Grid.SetRow(frame, 1);
            frame.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

            var mainGrid = new Grid { Style = (Style)Resources["CellGridStyle"] };
            // Column widths are star, auto and auto. The sampling and ID columns shrink to their
            // content and the title fills the remaining width, so on a 300-unit row with columns
            // measured at 40 and 60, the title gets 200.
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

            {
                var titleStack = new StackLayout();
                Grid.SetColumn(titleStack, 0);

                var titleLabel = new Label {
                    Style = (Style)Resources["ItemLabelStyle"],
                    Padding = 0,
                    Margin = 0
                };
                titleLabel.SetBinding(Label.TextProperty, "ProjectName");
                titleLabel.SetBinding(Label.TextColorProperty, "TextColor");
                // Same list-level font size as the header, so the header and the title scale
                // together.
                titleLabel.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextFontSize", source: MainListView));
                titleStack.Children.Add(titleLabel);
                mainGrid.Children.Add(titleStack);
            }

            {
                var samplingStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetColumn(samplingStack, 1);
                // When ShowSamplingNumber is false, the stack is hidden and its auto-width column
                // collapses, giving the title more room.
                samplingStack.SetBinding(VisualElement.IsVisibleProperty, "ShowSamplingNumber");

                var sampling1Label = new Label {
                    Style = (Style)Resources["ItemLabelStyle"],
                    Padding = 0,
                    TextColor = Color.Purple
                };
                sampling1Label.SetBinding(Label.TextProperty, "SamplingLabel");
                samplingStack.Children.Add(sampling1Label);
                mainGrid.Children.Add(samplingStack);
            }

            {
                var idStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetColumn(idStack, 2);

                var idTitleLabel = new Label {
                    Style = (Style)Resources["ItemLabelStyle"],
                    Text = "ID:",
                    Margin = new Thickness(-2, 0, 2, 0),
                    Padding = 0,
                    TextColor = Color.Black,
                };
                idStack.Children.Add(idTitleLabel);

                var idValueLabel = new Label {
                    Style = (Style)Resources["ItemLabelStyle"],
                    Padding = 0,
                    TextColor = Color.Black,
                };
                idValueLabel.SetBinding(Label.TextProperty, "Qqi_Id");
                idStack.Children.Add(idValueLabel);

                mainGrid.Children.Add(idStack);
            }

            frame.Content = mainGrid;
            grid.Children.Add(frame);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// The template builds a cancel button for a swiped row, nested inside two styled grids
        /// within a vertically centered stack.
        /// </summary>
        DataTemplate CreateCancelSwipeTemplate()
        {
            return new DataTemplate(() =>
            {
                var cancelButton = new Xamarin.Forms.Button
                {
                    Text = "Cancel/NRI",
                    Style = FindStyle("SwipeButtonTextStyle")
                };
                // The command is read from the list's BindingContext, so one view-model command
                // serves every row.
                cancelButton.SetBinding(Xamarin.Forms.Button.CommandProperty, new Xamarin.Forms.Binding("BindingContext.CancelProjectCommand", source: MainListView));
                // "." binds the button's own BindingContext, so the command receives whatever item
                // the template is shown for.
                cancelButton.SetBinding(Xamarin.Forms.Button.CommandParameterProperty, new Xamarin.Forms.Binding("."));

                var innerGrid = new Grid { Style = FindStyle("SwipeCellGridStyle") };
                innerGrid.Children.Add(cancelButton);

                var outerGrid = new Grid { Style = FindStyle("SwipeCellGridStyle") };
                outerGrid.Children.Add(innerGrid);

                var cancelStackLayout = new StackLayout
                {
                    Style = FindStyle("SwipeStackLayoutStyle"),
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center
                };
                cancelStackLayout.Children.Add(outerGrid);
                return cancelStackLayout;
            });
        }


		/// <summary>
		/// Message cells bind Message and TextColor from each item, and padding comes from the
		/// ListItemPadding style.
		/// </summary>
		private DataTemplate CreateMessageItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var messageLabel = new Label();
				messageLabel.SetBinding(Label.TextProperty, "Message");
				messageLabel.SetBinding(Label.TextColorProperty, "TextColor");

				var messageContent = new ContentView
				{
					Style = this.FindStyle("ListItemPadding"),
					Content = messageLabel
				};

				return new ViewCell { View = messageContent };
			});
		}

		/// <summary>
		/// The page dictionary is searched first, so a page style overrides an application style
		/// with the same key. The method returns null when neither dictionary has the key or when
		/// the value found is not a Style, and assigning null to Style leaves the element unstyled.
		/// </summary>
		private Style FindStyle(string key)
		{
			if (this.Resources != null && this.Resources.TryGetValue(key, out var localValue))
				return localValue as Style;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
				return appValue as Style;
			return null;
		}
	}
}
