using System;
using System.Collections;
using System.Globalization;
using Questionnaire.Core.Models;
using Xamarin.Forms;

namespace Questionnaire.Core.Converters
{
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }
    }

    // Visible only when the bound text (e.g. a unit of measure) has something to show.
    public class NotVisibleIfBlankConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BindableProperty.UnsetValue;
        }
    }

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

    // A question's attachment shows in the photo tab or the PDF tab by its extension (as Helpers counts them:
    // "pdf" is a PDF, anything else a picture); deleted attachments show in neither.
    public abstract class MediaKindConverter : IValueConverter
    {
        private readonly bool _pdf;

        protected MediaKindConverter(bool pdf)
        {
            _pdf = pdf;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is MediaInfo media && !media.Deleted
                && string.Equals(media.FileExtension, "pdf", StringComparison.OrdinalIgnoreCase) == _pdf;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BindableProperty.UnsetValue;
        }
    }

    public class IsImageConverter : MediaKindConverter
    {
        public IsImageConverter() : base(false) { }
    }

    public class IsPdfConverter : MediaKindConverter
    {
        public IsPdfConverter() : base(true) { }
    }
}
