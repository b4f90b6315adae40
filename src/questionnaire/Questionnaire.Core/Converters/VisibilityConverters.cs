using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace Questionnaire.Core.Converters
{
    // Visible when a count (e.g. SectionItem.ErrorCount) or a collection is above zero.
    public class VisibilityByCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ICollection collection)
            {
                return collection.Count > 0;
            }
            return double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any,
                CultureInfo.InvariantCulture, out var count) && count > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BindableProperty.UnsetValue;
        }
    }
}
