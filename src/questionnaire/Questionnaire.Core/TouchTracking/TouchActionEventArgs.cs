using System;
using Xamarin.Forms;

namespace Questionnaire.Core.TouchTracking
{
    // One step of one finger: Id tells fingers apart, Location is in device-independent units of the element.
    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        public long Id { get; }

        public TouchActionType Type { get; }

        public Point Location { get; }

        public bool IsInContact { get; }
    }
}
