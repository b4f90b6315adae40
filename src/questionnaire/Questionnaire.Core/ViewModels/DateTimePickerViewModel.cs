/*
 * Holds the state for a date and time picker page. The constructor sizes the view from the main
 * page and seeds SelectedTime with the current moment as picker column values. SaveAndExit passes
 * the chosen value to Saving subscribers and then navigates back.
 */
using System;
using Questionnaire.Core.Models;
using System.Globalization;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Questionnaire.Core.ViewModels
{

    public class DateTimePickerViewModel : BaseViewModel<DateTimePickerModel, CouchbaseContext>, IDisposable
    {
        #region Data

        /// <summary>
        /// Column values for the picker, in year, month, day, hour, minute order.
        /// </summary>
        private ObservableCollection<object> _selectedtime;

        DateTime _currentTime { get; set; }
        #endregion

        #region Delegation and Event
        public event EventHandler<Helper.EventArgs<DateTime>> Saving;
        #endregion
        #region Properties

        public ObservableCollection<object> SelectedTime
        {
            get { return _selectedtime; }
            set
            {
                _selectedtime = value;
                RaisePropertyChanged("SelectedTime");
            }
        }

        private double _width;
        public double Width
        {
            get { return _width; }
            set
            {
                SetProperty(ref _width, value);
            }
        }

        private double _height;
        public double Height
        {
            get { return _height; }
            set
            {
                SetProperty(ref _height, value);
            }
        }

        /// <summary>
        /// Plain storage with no change notification, so bound views are not told when it changes.
        /// </summary>
        public DateTime CurrentTime
        {
            get { return _currentTime; }
            set
            {
                _currentTime = value;
            }
        }

        #endregion

        #region Constructor
        public DateTimePickerViewModel(CouchbaseContext session) : base(session)
        {
            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            Width = Application.Current.MainPage.Width;
            Height = Application.Current.MainPage.Height - 170;
            // Built as text columns: the year, the culture's month name cut to at most three
            // letters, then day, hour and minute padded to two digits. At 7:05 on the third day,
            // the last three entries are "03", "07" and "05".
            ObservableCollection<object> selDate = new ObservableCollection<object>();

            DateTime _date = DateTime.Now;

            string strValue = _date.ToString("dd/mm/yyy HH:mm:ss");

            selDate.Add(_date.Year.ToString());
            string monthName = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(_date.Month);
            selDate.Add(monthName.Substring(0, Math.Min(3, monthName.Length)));
            selDate.Add(_date.Day.ToString().PadLeft(2, '0'));
            selDate.Add(_date.Hour.ToString().PadLeft(2, '0'));
            selDate.Add(_date.Minute.ToString().PadLeft(2, '0'));

            SelectedTime = selDate;
        }
        #endregion

        #region Init
        public void Init()
        {
        }
        #endregion

        /// <summary>
        /// Subscribers receive the value before navigation back; with no subscriber, the event call
        /// is skipped.
        /// </summary>
        public void SaveAndExit(DateTime value)
        {
            Saving?.Invoke(this, new Helper.EventArgs<DateTime>(value));
            RequestBack();
        }

   
        #region Dispose
        /// <summary>
        /// Releases the model, then asks the garbage collector to run.
        /// </summary>
        public void Dispose()
        {
            Model.Dispose();
            GC.Collect();
        }
        #endregion
    }
}
