/*
 * Holds per-section item counts and display colours; SetNotApplicable chooses the background from
 * the counts and the not-applicable flag.
 */
using Xamarin.Forms;

namespace Questionnaire.Core.Models
{
    public class SectionItemInfo
    {
        public int TotalCount { get; set; }
        public int CompleteCount { get; set; }
        public int IncompleteCount { get; set; }
        public int ErrorCount { get; set; }
        public int NACount { get; set; }

        public Color BackgroundColor { get; set; } = Color.White;
        public Color TextColor { get; set; } = Color.Black;

        public bool IsNotApplicable { get; set; }
        public bool ItemCountVisible { get; set; } = true;
        public bool ErrorCountVisible { get; set; } = true;

        public SectionItemInfo()
        {
        }

        /// <summary>
        /// The background follows a precedence order. Not applicable, or every item NA, gives light
        /// gray; otherwise any error gives the first hex colour; otherwise no incomplete items
        /// gives the second hex colour; otherwise white. With TotalCount and NACount both 0 the
        /// section shows gray, and the text is always black.
        /// </summary>
        public void SetNotApplicable(bool isNotApplicable)
        {
            IsNotApplicable = isNotApplicable;
            TextColor = Color.Black;

            if (isNotApplicable || NACount == TotalCount)
            {
                BackgroundColor = Color.LightGray;
                TextColor = Color.Black;
            }
            else if (ErrorCount > 0)
            {
                BackgroundColor = Color.FromHex("#ffb7bf");
            }
            else if (IncompleteCount == 0)
            {
                BackgroundColor = Color.FromHex("#b8e0b4");
            }
            else
            {
                BackgroundColor = Color.White;
            }
        }
    }
}
