/*
 * Resource dictionary whose constructor fills it with its markup-declared resources by calling
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfAutoComplete.XForms;
using DLToolkit.Forms.Controls;

namespace Questionnaire.Core.Pages
{
	public partial class CustomDataTemplate : ResourceDictionary
	{
		public CustomDataTemplate()
		{
			InitializeComponent();
		}
	}
}
