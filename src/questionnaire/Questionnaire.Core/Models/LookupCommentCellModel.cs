/*
 * Both the text and the flag raise PropertyChanged. A real change of Selected also raises
 * SelectionChanged, so a list can follow picks without watching each cell's properties.
 */
using System;

namespace Questionnaire.Core.Models
{
    // One predefined comment of a question (predefinedCommentList), with the switch that picks it.
    public class LookupCommentCellModel : NotifyPropertyChanged
    {
        private string _predefinedComment;
        private bool _selected;

        public event EventHandler SelectionChanged;

        public string PredefinedComment
        {
            get { return _predefinedComment; }
            set { SetProperty(ref _predefinedComment, value); }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // SetProperty returns false for an unchanged value, so setting Selected to true
                // twice raises SelectionChanged only once.
                if (SetProperty(ref _selected, value))
                {
                    SelectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public LookupCommentCellModel(string predefinedComment)
        {
            PredefinedComment = predefinedComment;
        }
    }
}
