/*
 * Declares a XAML-compiled resource dictionary that is filled from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Plugin.Permissions;
using Questionnaire.Controls;
using Utilities;
using Questionnaire.Core.Converters;

namespace Questionnaire.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Converters : ResourceDictionary
    {
        public Converters()
		{
			// Without this call, the dictionary holds none of the entries declared in XAML.
			InitializeComponent();
		}
	}
}
