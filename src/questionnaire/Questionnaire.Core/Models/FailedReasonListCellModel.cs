/*
 * Wraps one selectable failed reason for a list row, built from a "reason|id" string. Both
 * properties notify through SetProperty, and changing Selected also raises SwitchChanged so an
 * owner can react to the toggle. Dispose detaches those handlers.
 */
#nullable enable
using System;
using Couchbase.Lite;
using Questionnaire.Core.Util;
using Xamarin.Forms.Internals;

namespace Questionnaire.Core.Models {

    public class FailedReasonListCellModel : NotifyPropertyChanged, IDisposable {
        private string? _predefinedFailedReason;
        private bool _selected;

        public string? PredefinedFailedReason {
            get {
                return _predefinedFailedReason;
            }

            set {
                SetProperty(ref _predefinedFailedReason, value);
            }
        }

        public string Id { get; set; }
        public bool Selected {
            get {
                return _selected;
            }

            set {
                SetProperty(ref _selected, value);
                // This runs on every assignment, even when the value is unchanged, because it
                // ignores what SetProperty reports.
                SwitchChanged?.Invoke(this, new EventArgs());
            }
        }

        public event EventHandler SwitchChanged;

        /// <summary>
        /// For example, "Broken seal|7" gives the reason "Broken seal" and the Id "7". Input
        /// without a '|' throws IndexOutOfRangeException at split[1], and any segments after the
        /// second are ignored.
        /// </summary>
        public FailedReasonListCellModel(string failedReason) {
            var split = failedReason.Split('|');
            PredefinedFailedReason = split[0];
            Id = split[1];
        }

        public void Dispose() {
            SwitchChanged = null;
        }
    }
}
