/*
 * Display converters for stored answer text. TextToDateFormatConverter reformats a date, and the
 * two hyperlink converters split one stored string at its first bar into the part shown and the
 * part opened.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Questionnaire.Core.Converters
{
    // A stored date (text or DateTime) shown in the format given as parameter, by default the app's "MM/dd/yyyy".
    public class TextToDateFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var format = parameter as string ?? "MM/dd/yyyy";
            // DateTime and DateTimeOffset (in local time) are formatted directly. Text is parsed
            // with the invariant culture, so the stored form does not depend on the device, while
            // output uses the binding culture.
            if (value is DateTime date)
            {
                return date.ToString(format, culture);
            }
            if (value is DateTimeOffset offset)
            {
                return offset.LocalDateTime.ToString(format, culture);
            }
            var text = value as string;
            if (!string.IsNullOrEmpty(text) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date))
            {
                return date.ToString(format, culture);
            }
            // Text that does not parse is shown as it is; null or a non-string value gives an
            // empty string.
            return text ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Edited text goes back unchanged, with no date parsing.
            return value;
        }
    }

    // A Hyperlink answer is stored as "display text|url" (BindableQuestionGroup splits it the same way).
    public class HyperlinkDisplayTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string ?? string.Empty;
            var bar = text.IndexOf('|');
            // Only the first bar splits: "A|B|C" shows "A", and text without a bar is shown whole.
            return bar < 0 ? text : text.Substring(0, bar);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BindableProperty.UnsetValue;
        }
    }

    public class HyperlinkUrlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string ?? string.Empty;
            var bar = text.IndexOf('|');
            // Returns everything after the first bar, trimmed: "A| B|C" gives "B|C". Without a
            // bar, the whole text is used.
            return (bar < 0 ? text : text.Substring(bar + 1)).Trim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BindableProperty.UnsetValue;
        }
    }
}
