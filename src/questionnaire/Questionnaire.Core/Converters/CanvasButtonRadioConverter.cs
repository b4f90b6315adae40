using System;
using System.Globalization;
using Questionnaire.Core.Models;
using Xamarin.Forms;

namespace Questionnaire.Core.Converters
{
    // The canvas tool bar works as a radio group: the button whose ConverterParameter names the current
    // ACTION_TYPE gets a blue border, the others none.
    public class CanvasButtonRadioConverter : IValueConverter
    {
        private static readonly Color _selectedColor = Color.Blue;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && string.Equals(value.ToString(), parameter as string, StringComparison.OrdinalIgnoreCase)
                ? _selectedColor
                : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Color color && color == _selectedColor && Enum.TryParse(parameter as string, true, out ACTION_TYPE action))
            {
                return action;
            }
            return BindableProperty.UnsetValue;
        }
    }
}
