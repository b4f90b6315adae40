namespace Questionnaire.Core.Models
{
    // Kind of a drawing element on a canvas answer; stored by name as "ctrlType".
    public enum CanvasControlType
    {
        BITMAP,
        PATH,
        RECTANGLE,
        TEXT
    }
}
