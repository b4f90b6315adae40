/*
 * Fills an SfPicker with five columns of strings: years around the current one, three-letter month
 * names in the current culture, then zero-padded days, hours and minutes built by Numbers.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Syncfusion.SfPicker.XForms;

namespace Questionnaire.Core.CustomControls
{
    // The date-and-time picker of DateTimePickerPage: five columns (year, month, day, hour, minute) whose entries are
    // the strings DateTimePickerViewModel selects and the page parses back.
    public class DateTimePicker : SfPicker
    {
        public DateTimePicker()
        {
            var years = new ObservableCollection<object>();
            // Eleven entries: five years before the current one, the current one and five after.
            for (int year = DateTime.Now.Year - 5; year <= DateTime.Now.Year + 5; year++)
            {
                years.Add(year.ToString());
            }
            Month = new ObservableCollection<object>();
            for (int month = 1; month <= 12; month++)
            {
                var monthName = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month);
                // Math.Min keeps Substring from throwing on a month name shorter than three
                // characters.
                Month.Add(monthName.Substring(0, Math.Min(3, monthName.Length)));
            }
            // The day column always holds 1 to 31, whatever month is chosen.
            ItemsSource = new ObservableCollection<object> { years, Month, Numbers(1, 31), Numbers(0, 23), Numbers(0, 59) };
        }

        public ObservableCollection<object> Month { get; }

        static ObservableCollection<object> Numbers(int from, int to)
        {
            var numbers = new ObservableCollection<object>();
            for (int n = from; n <= to; n++)
            {
                // PadLeft turns 5 into "05"; 12 stays "12".
                numbers.Add(n.ToString().PadLeft(2, '0'));
            }
            return numbers;
        }
    }
}
