using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace Questionnaire.Core.Converters
{
    // Picture bytes (a photo's Content, a signature's BinaryValue) as an image; no bytes, no image.
    public class ByteArrayToImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bytes = value as byte[];
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BindableProperty.UnsetValue;
        }
    }

    // A bool state as one of two drawables of the app (Resources/drawable: nafilled, naunfilled, required, requiredgreen).
    public abstract class BoolImageConverter : IValueConverter
    {
        private readonly string _whenTrue;
        private readonly string _whenFalse;

        protected BoolImageConverter(string whenTrue, string whenFalse)
        {
            _whenTrue = whenTrue;
            _whenFalse = whenFalse;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageSource.FromFile(value is bool flag && flag ? _whenTrue : _whenFalse);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BindableProperty.UnsetValue;
        }
    }

    public class NAImageConverter : BoolImageConverter
    {
        public NAImageConverter() : base("nafilled.png", "naunfilled.png") { }
    }

    // The name one QuestionPage XAML uses for the same converter (it keys it "NAImageConverter").
    public class NotApplicableImageConverter : NAImageConverter
    {
    }

    // Bound to Incomplete of a mandatory question: red while unanswered, green once answered.
    public class RequiredControlIconConverter : BoolImageConverter
    {
        public RequiredControlIconConverter() : base("required.png", "requiredgreen.png") { }
    }
}
