/*
 * Bindable row model for a multi-select list. Each option carries an id, display text and a
 * selection flag. An "other" option also carries free text, which decides whether its switch may
 * be toggled. Selection changes raise SwitchChanged only once IsInitValue is cleared, so the owner
 * can fill rows without getting events. Changing OtherOptionText recomputes IsSwitchEnabled
 * through DoEnableSwitch.
 */
using System;
using Questionnaire.Core.Models;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    public class MultiSelectCellModel : NotifyPropertyChanged
    {
        public event EventHandler SwitchChanged;
        public string Id { get; set; }

        int _index;
        public int Index
        {
            get => _index;
            set => SetProperty(ref _index, value);
        }

        string _text;
        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        bool _isOther;
        public bool IsOther
        {
            get => _isOther;
            set => SetProperty(ref _isOther, value);
        }

        string _otherOptionText;
        public string OtherOptionText
        {
            get => _otherOptionText;
            set
            {
                SetProperty(ref _otherOptionText, value);
                DoEnableSwitch();
            }
        }

        // 初回起動時だけ SwitchChanged ハンドラを呼ばないようにするフラグ
        public bool IsInitValue { get; set; } = true;

        bool _selected;
        public bool Selected
        {
            get => _selected;
            set
            {
                SetProperty(ref _selected, value);
                // Once IsInitValue is false, the event is raised after any assignment. The check
                // does not look at whether the value actually changed.
                if (!IsInitValue)
                {
                    SwitchChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        // 切替可能かどうか
        private bool _isSwitchEnabled = true;
        public bool IsSwitchEnabled
        {
            get => _isSwitchEnabled;
            set
            {
                SetProperty(ref _isSwitchEnabled, value);
                RaisePropertyChanged(nameof(IsSwitchEnabled));
            }
        }


        public MultiSelectCellModel(string text, bool isOther = false, string otherOptionText = "")
        {
            // text must be "label|id". The part after the first bar becomes Id and the part before
            // it becomes Text, so "Yes|7" gives Text "Yes" and Id "7". A text without a bar throws
            // IndexOutOfRangeException.
            Id = text.Split('|')[1];
            _text = text.Split('|')[0];
            _isOther = isOther;
            _otherOptionText = otherOptionText;
            _isSwitchEnabled = true; // 初期状態では切替可能

            if (isOther)
            {
                // An "other" option starts with its switch disabled while its text is empty. A
                // normal option keeps the enabled default.
                DoEnableSwitch();
            }
        }

        // のスイッチ切り替え可否
        public void DoEnableSwitch()
        {
            // A row that is not "other" is always switchable. An "other" row is switchable only
            // when its text is non-empty, so "" or null disables it.
            if (!IsOther)
            {
                IsSwitchEnabled = true;
                return;
            }

            IsSwitchEnabled = !string.IsNullOrEmpty(OtherOptionText);
        }
        /// <summary>
        /// Clears every handler on SwitchChanged. The class does not implement IDisposable, so
        /// callers must call this directly.
        /// </summary>
        public void Dispose() => SwitchChanged = null;
    }
}
