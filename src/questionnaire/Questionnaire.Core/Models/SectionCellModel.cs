/*
 * Reads one section entry from a Couchbase Lite dictionary and exposes its name, suffix and N/A
 * flag as bindable properties. All three setters go through SetSectionProperty. That helper
 * notifies the property and the combined SectionNameAndSuffix. It raises SectionCellDataChanged
 * only once DisableIncomingEvent is false, which it is not by default.
 */
using System;
using Couchbase.Lite;

namespace Questionnaire.Core.Models
{
    // One entry of an inspection's sections[] in the section list; SectionItem holds its counts and colours.
    public class SectionCellModel : NotifyPropertyChanged, IDisposable
    {
        private string _sectionName;
        private string _sectionSuffix;
        private bool _notApplicable;

        // Raised when the user changes the name, suffix or N/A, unless DisableIncomingEvent is set.
        public event EventHandler<EventArgs> SectionCellDataChanged;

        public bool DisableIncomingEvent { get; set; } = true;
        public long Qsi_Id { get; }
        public bool IsVisible { get; }
        public SectionItemInfo SectionItem { get; set; }

        public string SectionName
        {
            get { return _sectionName; }
            set { SetSectionProperty(ref _sectionName, value); }
        }

        public string SectionSuffix
        {
            get { return _sectionSuffix; }
            set { SetSectionProperty(ref _sectionSuffix, value); }
        }

        public bool NotApplicable
        {
            get { return _notApplicable; }
            set { SetSectionProperty(ref _notApplicable, value); }
        }

        public string SectionNameAndSuffix
        {
            // The space is added only when there is a suffix: "Kitchen" and "2" give "Kitchen 2",
            // while "Kitchen" and null give "Kitchen".
            get { return SectionName + (string.IsNullOrEmpty(SectionSuffix) ? "" : " ") + SectionSuffix; }
        }

        /// <summary>
        /// Assigns the backing fields directly, so construction raises no notifications or events.
        /// </summary>
        public SectionCellModel(DictionaryObject source, SectionItemInfo sectionItem)
        {
            Qsi_Id = source.GetLong("qsi_Id");
            _sectionName = source.GetString("sectionName");
            _sectionSuffix = source.GetString("sectionSuffix");
            _notApplicable = source.GetBoolean("na");
            IsVisible = source.GetBoolean("isVisible");
            SectionItem = sectionItem;
        }

        // Tells the bindings on SectionItem.* that the counts and colours were replaced or changed.
        public void RasiseSectionItemChanged()
        {
            RaisePropertyChanged(nameof(SectionItem));
        }

        private void SetSectionProperty<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // When SetProperty reports no change, neither the combined text nor
            // SectionCellDataChanged is raised.
            if (!SetProperty(ref field, value, propertyName))
            {
                return;
            }

            RaisePropertyChanged(nameof(SectionNameAndSuffix));
            if (!DisableIncomingEvent)
            {
                SectionCellDataChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            // Drops every subscriber, so the cell keeps no references to its listeners.
            SectionCellDataChanged = null;
        }
    }
}
