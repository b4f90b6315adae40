using System;
using System.Globalization;
using Xamarin.Forms;

namespace Questionnaire.Core.Converters
{
    // A bool state of a question, section or gateway shown as a colour. The unset colours are the app's style
    // defaults (App resources: swipe buttons are white on blue, section headers light yellow); the set colours are
    // the ones the models use for the same states (N/A #ffdf75 or light gray, failed #ffb7bf, done #b8e0b4).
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

    public class SectionNABGColorConverter : BoolColorConverter
    {
        public SectionNABGColorConverter() : base(Color.LightGray, Color.LightYellow) { }
    }

    public class NABGColorConverter : BoolColorConverter
    {
        public NABGColorConverter() : base(Color.FromHex("#ffdf75"), Color.Blue) { }
    }

    public class NATextColorConverter : BoolColorConverter
    {
        public NATextColorConverter() : base(Color.Black, Color.White) { }
    }

    public class FailedBGColorConverter : BoolColorConverter
    {
        public FailedBGColorConverter() : base(Color.FromHex("#ffb7bf"), Color.Blue) { }
    }

    public class FailedTextColorConverter : BoolColorConverter
    {
        public FailedTextColorConverter() : base(Color.Red, Color.White) { }
    }

    public class PassToFutureBGColorConverter : BoolColorConverter
    {
        public PassToFutureBGColorConverter() : base(Color.FromHex("#b8e0b4"), Color.Blue) { }
    }

    public class PassToFutureTextColorConverter : BoolColorConverter
    {
        public PassToFutureTextColorConverter() : base(Color.Black, Color.White) { }
    }

    // True for the gateway the replication currently uses.
    public class GatewayBGColorConverter : BoolColorConverter
    {
        public GatewayBGColorConverter() : base(Color.FromHex("#b8e0b4"), Color.White) { }
    }
}
