/*
 * The stages of one finger's touch that TouchActionEventArgs reports.
 */
namespace Questionnaire.Core.TouchTracking
{
    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }
}
