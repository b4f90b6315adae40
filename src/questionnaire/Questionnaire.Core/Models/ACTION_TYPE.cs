namespace Questionnaire.Core.Models
{
    // The tool chosen in the canvas and PDF tool bars; a touch does what the current tool says.
    public enum ACTION_TYPE
    {
        PAN,
        TEXT,
        DRAW,
        UPLOAD,
        TAKE_PHOTO,
        DELETE
    }
}
