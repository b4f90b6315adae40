/*
 * Bindable row for a dropdown list; each property raises change notification through SetProperty,
 * and the constructor fills them from an index, a label and an optional other-option flag and
 * text.
 */
using System;

using Couchbase.Lite;
using Questionnaire.Core.Util;
using Questionnaire.Core.Helper;

namespace Questionnaire.Core.Models
{
    public class DropdownCellModel : NotifyPropertyChanged
    {
        private int _index;
        public int Index
        {
            get => _index;
            set => SetProperty(ref _index, value);
        }

        private string _text;
        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        private bool _isOther;
        public bool IsOther
        {
            get => _isOther;
            set => SetProperty(ref _isOther, value);
        }

        private string _otherOptionText;
        public string OtherOptionText
        {
            get => _otherOptionText;
            set => SetProperty(ref _otherOptionText, value);
        }

        public DropdownCellModel(int index, string text, bool isOther = false, string otherOptionText = "")
        {
            Index = index;
            // Keeps only the text before the first pipe, so A|B gives A. Text without a pipe is
            // kept whole, and null text throws.
            Text = text.Split('|')[0];
            IsOther = isOther;
            OtherOptionText = otherOptionText;
        }
    }
}
