/*
 * Compiled XAML resource dictionary; its constructor fills it from the entries declared in the
 * paired markup.
 */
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
			// Until this runs the dictionary stays empty, so key lookups would fail.
			InitializeComponent();
		}

	}
}
