using Questionnaire.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Questionnaire.Core.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SubmitPage : BasePage<SubmitViewModel>
	{
		private static DataTemplate CreateSpacerCellTemplate()
		{
			return new DataTemplate(() => new ViewCell
			{
				View = new Frame
				{
					HeightRequest = 400d
				}
			});
		}
	}
}
