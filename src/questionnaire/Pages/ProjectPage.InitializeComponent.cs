/*
 * Builds the project page's title bar, message list, busy indicator and swipeable project list in
 * code.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Questionnaire.Core.Converters;
using Questionnaire.Core.Behaviors;

namespace Questionnaire.Core.Pages {
	public partial class ProjectPage : BasePage<Questionnaire.Core.ViewModels.ProjectViewModel> {
		/// <summary>
		/// Style lookups check the page's resources first, then the application's.
		/// </summary>
		private void InitializeComponent() {
			object FindResource(string key) {
				if (Resources != null && Resources.TryGetValue(key, out var value))
					return value;
				return Application.Current.Resources[key];
			}

			var titleGrid = new Grid();
			var menuButton = new ImageButton();
			var titleLabel = new Label();
			var managerLabel = new Label();
			var versionLabel = new Label();
			var refreshButton = new ImageButton();
			var replicationErrorConverter = new FailedBGColorConverter();
			var itemTappedConverter = new SFItemTappedEventArgsConverter();
			var itemHoldingConverter = new SFItemHoldingEventArgsConverter();
			var resources = new ResourceDictionary();
			var pageGrid = new Grid();
			var messageFrame = new Frame();
			var messageListView = new ListView();
			var messageTemplate = new DataTemplate();
			var progressFrame = new Frame();
			var progressLayout = new StackLayout();
			var progressBar = new Syncfusion.XForms.ProgressBar.SfCircularProgressBar();
			var projectFrame = new Frame();
			var projectLayout = new StackLayout();
			var projectListView = new Syncfusion.ListView.XForms.SfListView();
			var itemTappedBehavior = new EventToCommandBehavior();
			var itemHoldingBehavior = new EventToCommandBehavior();
			var projectTemplate = new DataTemplate();
			var rightSwipeTemplate = new DataTemplate();
			var leftSwipeTemplate = new DataTemplate();

			INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
			NameScope.SetNameScope(this, nameScope);
			nameScope.RegisterName("clickToShowPopup", menuButton);
			if (menuButton.StyleId == null)
				menuButton.StyleId = "clickToShowPopup";
			nameScope.RegisterName("MessageList", messageListView);
			if (messageListView.StyleId == null)
				messageListView.StyleId = "MessageList";
			nameScope.RegisterName("MainListView", projectListView);
			if (projectListView.StyleId == null)
				projectListView.StyleId = "MainListView";
			nameScope.RegisterName("RightSwipeTemplate", rightSwipeTemplate);
			nameScope.RegisterName("LeftSwipeTemplate", leftSwipeTemplate);
			clickToShowPopup = menuButton;
			MessageList = messageListView;
			MainListView = projectListView;
			RightSwipeTemplate = rightSwipeTemplate;
			LeftSwipeTemplate = leftSwipeTemplate;

			Resources = resources;
			resources.MergedDictionaries.Add(Application.Current.Resources);
			resources.Add("ReplicationErrorBGColorConverter", replicationErrorConverter);
			resources.Add("SFItemTappedConverter", itemTappedConverter);
			resources.Add("SFItemHoldingEventArgsConverter", itemHoldingConverter);
			SetValue(Page.TitleProperty, "");

			// Title bar
			titleGrid.Style = (Style)FindResource("NoPaddingCellGridStyle");
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
			titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

			menuButton.SetValue(Grid.RowProperty, 1);
			menuButton.SetValue(Grid.ColumnProperty, 0);
			menuButton.Style = (Style)FindResource("ButtonIconStyle");
			menuButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("hamburgerwhite.png"));
			menuButton.SetBinding(ImageButton.CommandProperty, new Binding("MenuCommand"));
			titleGrid.Children.Add(menuButton);

			titleLabel.SetValue(Grid.RowProperty, 1);
			titleLabel.SetValue(Grid.ColumnProperty, 1);
			titleLabel.SetValue(Label.TextProperty, "IXLEDEX Inspection App");
			titleLabel.Style = (Style)FindResource("AppLabelStyle");
			titleGrid.Children.Add(titleLabel);

			managerLabel.SetValue(Grid.RowProperty, 1);
			managerLabel.SetValue(Grid.ColumnProperty, 2);
			managerLabel.SetBinding(Label.TextProperty, new Binding("IsManager"));
			managerLabel.Style = (Style)FindResource("AppLabelStyle");
			managerLabel.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Small, typeof(Label)));
			managerLabel.SetValue(View.MarginProperty, new Thickness(0d, 8d, 15d, 0d));
			titleGrid.Children.Add(managerLabel);

			versionLabel.SetValue(Grid.RowProperty, 1);
			versionLabel.SetValue(Grid.ColumnProperty, 3);
			versionLabel.SetBinding(Label.TextProperty, new Binding("AppVesionStr"));
			versionLabel.Style = (Style)FindResource("AppLabelStyle");
			versionLabel.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Small, typeof(Label)));
			versionLabel.SetValue(View.MarginProperty, new Thickness(0d, 8d, 0d, 0d));
			titleGrid.Children.Add(versionLabel);

			refreshButton.SetValue(Grid.RowProperty, 1);
			refreshButton.SetValue(Grid.ColumnProperty, 4);
			refreshButton.Style = (Style)FindResource("ButtonIconStyle");
			refreshButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("refresh.png"));
			refreshButton.SetBinding(ImageButton.CommandProperty, new Binding("RefreshProjectCommand"));
			refreshButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("EnableRefreshButton"));
			titleGrid.Children.Add(refreshButton);

			SetValue(NavigationPage.TitleViewProperty, titleGrid);

			// Page content
			pageGrid.Style = (Style)FindResource("PageStyle");
			pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			// Messages
			messageFrame.SetValue(Grid.RowProperty, 0);
			messageFrame.Style = (Style)FindResource("ItemFrameStyle");
			messageFrame.SetValue(VisualElement.HeightRequestProperty, 180d);
			messageFrame.SetValue(Layout.PaddingProperty, new Thickness(10d));
			messageFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ReplicationError", converter: replicationErrorConverter));
			messageFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowMessage", BindingMode.TwoWay));

			messageListView.Style = (Style)FindResource("ListViewStyle");
			messageListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("MessageList"));
			((IDataTemplate)messageTemplate).LoadTemplate = new MessageItemTemplate {
				parentValues = new object[] { messageTemplate, messageListView, messageFrame, pageGrid, this },
				root = this
			}.LoadDataTemplate;
			messageListView.SetValue(ItemsView<Cell>.ItemTemplateProperty, messageTemplate);
			messageFrame.SetValue(ContentView.ContentProperty, messageListView);
			pageGrid.Children.Add(messageFrame);

			// Busy indicator
			progressFrame.SetValue(Grid.RowProperty, 1);
			progressFrame.Style = (Style)FindResource("ItemFrameStyle");
			progressFrame.SetValue(Layout.PaddingProperty, new Thickness(10d));
			progressFrame.SetValue(VisualElement.BackgroundColorProperty, Color.White);
			progressFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ProgressVisible", BindingMode.TwoWay));

			progressBar.SetValue(Syncfusion.XForms.ProgressBar.ProgressBarBase.IsIndeterminateProperty, true);
			progressBar.SetValue(Syncfusion.XForms.ProgressBar.SfCircularProgressBar.IndicatorOuterRadiusProperty, 0.9);
			progressBar.SetValue(Syncfusion.XForms.ProgressBar.SfCircularProgressBar.IndicatorInnerRadiusProperty, 0.8);
			progressBar.SetValue(Grid.ColumnProperty, 0);
			progressBar.SetValue(Grid.RowProperty, 0);
			progressBar.SetValue(Syncfusion.XForms.ProgressBar.ProgressBarBase.TrackColorProperty, new Color(0.7568627595901489, 0.32156863808631897, 0.2666666805744171, 0.20000000298023224));
			progressBar.SetValue(Syncfusion.XForms.ProgressBar.ProgressBarBase.ProgressColorProperty, new Color(0.7568627595901489, 0.32156863808631897, 0.2666666805744171, 1d));
			progressBar.SetValue(Syncfusion.XForms.ProgressBar.SfCircularProgressBar.ShowProgressValueProperty, false);
			progressLayout.Children.Add(progressBar);
			progressFrame.SetValue(ContentView.ContentProperty, progressLayout);
			pageGrid.Children.Add(progressFrame);

			// Projects
			projectFrame.SetValue(Grid.RowProperty, 2);
			projectFrame.Style = (Style)FindResource("ItemFrameStyle");

			projectListView.SetBinding(Syncfusion.ListView.XForms.SfListView.ItemsSourceProperty, new Binding("ProjectList"));
			projectListView.SetValue(Syncfusion.ListView.XForms.SfListView.AutoFitModeProperty, Syncfusion.ListView.XForms.AutoFitMode.Height);
			projectListView.SetValue(Syncfusion.ListView.XForms.SfListView.AllowSwipingProperty, true);

			itemTappedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
			itemTappedBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
			itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("ItemTappedCommand"));
			itemTappedBehavior.EventArgsConverter = itemTappedConverter;
			projectListView.Behaviors.Add(itemTappedBehavior);

			itemHoldingBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemHolding");
			itemHoldingBehavior.SetValue(EventToCommandBehavior.UseInputParameterProperty, true);
			itemHoldingBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("ItemHoldingCommand"));
			projectListView.Behaviors.Add(itemHoldingBehavior);

			((IDataTemplate)projectTemplate).LoadTemplate = new ProjectItemTemplate {
				parentValues = new object[] { projectTemplate, projectListView, projectLayout, projectFrame, pageGrid, this },
				root = this
			}.LoadDataTemplate;
			projectListView.SetValue(Syncfusion.ListView.XForms.SfListView.ItemTemplateProperty, projectTemplate);

			((IDataTemplate)rightSwipeTemplate).LoadTemplate = new RightSwipeItemTemplate {
				parentValues = new object[] { rightSwipeTemplate, projectListView, projectLayout, projectFrame, pageGrid, this },
				root = this
			}.LoadDataTemplate;
			projectListView.SetValue(Syncfusion.ListView.XForms.SfListView.RightSwipeTemplateProperty, rightSwipeTemplate);

			((IDataTemplate)leftSwipeTemplate).LoadTemplate = new LeftSwipeItemTemplate {
				parentValues = new object[] { leftSwipeTemplate, projectListView, projectLayout, projectFrame, pageGrid, this },
				root = this
			}.LoadDataTemplate;
			projectListView.SetValue(Syncfusion.ListView.XForms.SfListView.LeftSwipeTemplateProperty, leftSwipeTemplate);

			projectLayout.Children.Add(projectListView);
			projectFrame.SetValue(ContentView.ContentProperty, projectLayout);
			pageGrid.Children.Add(projectFrame);

			SetValue(ContentPage.ContentProperty, pageGrid);
		}
	}
}
