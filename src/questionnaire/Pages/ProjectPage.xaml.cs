using Xamarin.Forms;
using Questionnaire.Core.ViewModels;

namespace Questionnaire.Core.Pages
{
	public partial class ProjectPage : BasePage<ProjectViewModel>
	{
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
