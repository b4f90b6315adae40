using System;
using System.Globalization;
using Xamarin.Forms;

namespace Questionnaire.Core.Converters
{
    // A bool state shown as a colour: the set colours are the ones the models use for the same states
    // (failed #ffb7bf, done #b8e0b4).
    public abstract class BoolColorConverter : IValueConverter
    {
        private readonly Color _whenTrue;
        private readonly Color _whenFalse;

        protected BoolColorConverter(Color whenTrue, Color whenFalse)
        {
            _whenTrue = whenTrue;
            _whenFalse = whenFalse;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? _whenTrue : _whenFalse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BindableProperty.UnsetValue;
        }
    }

    public class FailedBGColorConverter : BoolColorConverter
    {
        public FailedBGColorConverter() : base(Color.FromHex("#ffb7bf"), Color.Blue) { }
    }

    // True for the gateway the replication currently uses.
    public class GatewayBGColorConverter : BoolColorConverter
    {
        public GatewayBGColorConverter() : base(Color.FromHex("#b8e0b4"), Color.White) { }
    }
}
