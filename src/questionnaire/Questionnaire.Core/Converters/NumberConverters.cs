/*
 * Convert formats the boxed number with the binding culture, falling back to the current culture.
 * ConvertBack trims the text and hands it to the subclass parser, whose boxed float, int or
 * decimal becomes the new value.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Questionnaire.Core.Converters
{
    // Shows a nullable number in an Entry and reads the typed text back: blank text means no answer (null),
    // text that is not a number leaves the answer unchanged.
    public abstract class NumberTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? string.Empty : System.Convert.ToString(value, culture ?? CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            // UnsetValue makes the binding skip the update, so a half-typed entry such as "-"
            // keeps the previous number.
            return TryParse(text.Trim(), culture ?? CultureInfo.CurrentCulture, out var number) ? number : BindableProperty.UnsetValue;
        }

        protected abstract bool TryParse(string text, CultureInfo culture, out object number);
    }

    public class FloatConverter : NumberTextConverter
    {
        protected override bool TryParse(string text, CultureInfo culture, out object number)
        {
            // NumberStyles.Float allows a sign, a decimal point and an exponent but no group
            // separators. Under en-US, "1,250" is rejected while "1.5e3" gives 1500.
            var ok = float.TryParse(text, NumberStyles.Float, culture, out var value);
            number = value;
            return ok;
        }
    }

    public class IntegerConverter : NumberTextConverter
    {
        protected override bool TryParse(string text, CultureInfo culture, out object number)
        {
            var ok = int.TryParse(text, NumberStyles.Integer, culture, out var value);
            number = value;
            return ok;
        }
    }

    public class DecimalConverter : NumberTextConverter
    {
        protected override bool TryParse(string text, CultureInfo culture, out object number)
        {
            // NumberStyles.Number allows group separators but no exponent: under en-US, "1,250.5"
            // gives 1250.5.
            var ok = decimal.TryParse(text, NumberStyles.Number, culture, out var value);
            number = value;
            return ok;
        }
    }
}
