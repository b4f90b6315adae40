/*
 * Display row for an inspection that can be swapped, filled from a query row dictionary; the two
 * color properties raise change notifications so a bound list can restyle the row.
 */
using Questionnaire.Core.Util;
using System;
using Xamarin.Forms;

namespace Questionnaire.Core.Models
{
    public class SwapInspectionsCellModel : NotifyPropertyChanged, IDisposable
    {
        public long Qqi_Id { get; set; }
        public string InspectionName { get; set; }
        public long SwapQqi_Id { get; set; }
        public long IKey { get; set; }
        public string InspectionStatus { get; set; }
        public string Status { get; set; }

        Color _backgroundColor;
        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                SetProperty(ref _backgroundColor, value);
                RaisePropertyChanged(nameof(BackgroundColor));
            }
        }

        Color _foregroundColor;
        public Color ForegroundColor
        {
            get { return _foregroundColor; }
            set
            {
                SetProperty(ref _foregroundColor, value);
                RaisePropertyChanged(nameof(ForegroundColor));
            }
        }

        /// <summary>
        /// The colors are not set here and keep their defaults until assigned.
        /// </summary>
        public SwapInspectionsCellModel(Couchbase.Lite.IDictionaryObject source)
        {
            Status = source["status"].String;
            Qqi_Id = source["qqi_Id"].Long;
            // The status is appended in parentheses only when non-empty, e.g. name "Lot A" and
            // status "Open" give "Lot A (Open)".
            InspectionName = source["name"].String + (source["inspectionStatus"].String == "" ? "" : " (" + source["inspectionStatus"].String + ")");
            // Rows without swapQqi_Id or iKey get 0 instead.
            SwapQqi_Id = source.Contains("swapQqi_Id") ? source["swapQqi_Id"].Long : 0;
            IKey = source.Contains("iKey") ?  source["iKey"].Long : 0;
        }
        public void Dispose()
        {
        }
    }
}
