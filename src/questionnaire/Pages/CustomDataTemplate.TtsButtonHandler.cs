/*
 * Handles taps on a TTSView in these templates by passing the title of the bound question to
 * TTSService.Speak.
 */
namespace Questionnaire.Core.Pages
{
	using System;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using Newtonsoft.Json;
	using Syncfusion.SfPdfViewer.XForms;
	using SkiaSharp;
	using Questionnaire.Core.Controls;


	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomDataTemplate : ResourceDictionary
	{
		void TTSButton_Tapped(object sender, System.EventArgs e)
		{
			TTSView view = sender as TTSView;
			// A tapped view whose binding context is not a FlattenedQuestion speaks nothing.
			if(view.BindingContext is FlattenedQuestion item)
				Services.TTSService.Speak(item.Title);
		}
	}
}
