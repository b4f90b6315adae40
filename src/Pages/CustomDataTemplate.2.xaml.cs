using System.Collections.Generic;
using Questionnaire.Core.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomDataTemplate : ResourceDictionary
    {
		public CustomDataTemplate()
		{
			InitializeComponent();
		}

		private sealed partial class QuestionCellTemplate
		{
			internal object LoadDataTemplate()
			{
				var cell = new ViewCell();
				NameScope.SetNameScope(cell, new NameScope());

				var frame = new Frame();
				var grid = new Grid();
				var container = new StackLayout();
				var headerLayout = new StackLayout();
				var headerLabel = new Label();
				var questionLabel = new Label();
				var questionTap = new TapGestureRecognizer();
				var linkLayout = new StackLayout();
				var linkLabel = new HyperlinkLabel();

				frame.Style = (Style)FindResource("ItemFrameStyle");
				grid.Style = (Style)FindResource("CellGridStyle");

				container.VerticalOptions = LayoutOptions.Fill;
				container.HorizontalOptions = LayoutOptions.Start;

				headerLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplaySectionHeader"));
				headerLayout.Style = (Style)FindResource("QuestionHeaderStyle");
				headerLabel.SetBinding(Label.TextProperty, new Binding("SectionHeader"));
				headerLabel.Style = (Style)FindResource("HeaderLabelStyle");
				headerLayout.Children.Add(headerLabel);
				container.Children.Add(headerLayout);

				questionLabel.SetBinding(Label.TextProperty, new Binding("Question"));
				questionLabel.FontAttributes = FontAttributes.Bold;
				questionTap.SetBinding(TapGestureRecognizer.CommandProperty,
					new Binding("Parent.BindingContext.QuestionLabelCommand", source: FindByName("MainListView")));
				questionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				questionLabel.GestureRecognizers.Add(questionTap);
				container.Children.Add(questionLabel);

				linkLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpanded"));
				linkLabel.SetBinding(Label.TextProperty,
					new Binding("TextValue", converter: (IValueConverter)FindResource("HyperlinkDisplayTextConverter")));
				linkLabel.SetBinding(HyperlinkLabel.UrlProperty,
					new Binding("TextValue", converter: (IValueConverter)FindResource("HyperlinkUrlConverter")));
				linkLabel.HorizontalOptions = LayoutOptions.Start;
				linkLayout.Children.Add(linkLabel);
				container.Children.Add(linkLayout);

				grid.Children.Add(container);
				frame.Content = grid;
				cell.View = frame;
				return cell;
			}

			private object FindResource(string key)
			{
				foreach (var parent in parentValues)
				{
					if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var value))
						return value;
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out value))
						return value;
					if (parent is Application application && application.Resources != null && application.Resources.TryGetValue(key, out value))
						return value;
				}

				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;

				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}

			private object FindByName(string name)
			{
				foreach (var parent in parentValues)
				{
					if (parent is BindableObject bindable && NameScope.GetNameScope(bindable) is INameScope scope)
					{
						var found = scope.FindByName(name);
						if (found != null)
							return found;
					}
				}

				return null;
			}
		}
	}
}
