/*
 * Exposes an About page title and a command that opens a fixed web page outside the app through
 * Xamarin.Essentials Launcher.
 */
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Questionnaire.Core.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public string Title { get; set; }

        public ICommand OpenWebCommand { get; }

        public AboutViewModel()
        {
            Title = "About";
            OpenWebCommand = new Command(async () => await Launcher.OpenAsync(new Uri("https://xamarin.com/platform")));
        }
    }
}
