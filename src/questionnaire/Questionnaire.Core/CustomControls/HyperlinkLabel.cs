/*
 * Underlines its text and, when tapped, hands Url to the Xamarin.Essentials Launcher to open it in
 * the browser.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Questionnaire.Core.CustomControls
{
    // A label that opens its Url in the browser when tapped (Hyperlink answers, the "Upgrade" menu entry).
    public class HyperlinkLabel : Label
    {
        public static readonly BindableProperty UrlProperty =
            BindableProperty.Create(nameof(Url), typeof(string), typeof(HyperlinkLabel), null);

        public HyperlinkLabel()
        {
            TextDecorations = TextDecorations.Underline;
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await OpenUrlAsync()) });
        }

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        private async System.Threading.Tasks.Task OpenUrlAsync()
        {
            // Url is trimmed first, so a Url with stray spaces still opens. A null, blank or
            // non-absolute Url fails TryCreate with UriKind.Absolute, and the tap does nothing.
            if (Uri.TryCreate(Url?.Trim(), UriKind.Absolute, out var uri))
            {
                await Launcher.OpenAsync(uri);
            }
        }
    }
}
