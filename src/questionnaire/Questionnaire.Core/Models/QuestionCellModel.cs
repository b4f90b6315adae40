/*
 * Wraps one question record from a Couchbase Lite dictionary as a bindable Xamarin.Forms view
 * model for a questionnaire cell. The constructor loads attached media into Images. It then reads
 * the record's answer and flags into private fields according to the 'answerControl' kind, and
 * computes border and background colours. Property setters raise change notifications, recolour
 * the cell and call UpdateData, which fires QuestionCellDataChanged once DisableIncomingEvent is
 * false. UpdateMutableItem goes the other way: it copies the current state into a mutable copy of
 * a question dictionary, writes per-kind answer fields and applies any pending SelectedImage
 * insert, delete or update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using Couchbase.Lite;
using Questionnaire.Core.Util;
using Xamarin.Forms;

namespace Questionnaire.Core.Models
{
    /// <summary>
    /// Holds two kinds of state. Getters that read Source on every access expose the record's
    /// configuration. Backing fields are seeded once by InitializeImages and InitializeValue and
    /// then edited through setters. The initialisers write fields directly, which skips SetProperty
    /// notifications and the recolour and UpdateData side effects that the public setters carry.
    /// </summary>
    public class QuestionCellModel : NotifyPropertyChanged, IDisposable
    {

        /// <summary>
        /// Icon for the comment button. InitializeValue sets it to notedefault.png when the trimmed
        /// comment is empty and to notegreen.png otherwise. The CommentText setter does not change
        /// it.
        /// </summary>
        private string _noteImageFile;
        public string NoteImageFile
        {
            get
            {
                return _noteImageFile;
            }
            set
            {
                SetProperty(ref _noteImageFile, value);
            }
        }

        /// <summary>
        /// Icon for the attachment button, chosen in InitializeImages from the active image count
        /// and RequireAttachment.
        /// </summary>
        private string _cameraImageFile;
        public string CameraImageFile
        {
            get
            {
                return _cameraImageFile;
            }
            set
            {
                SetProperty(ref _cameraImageFile, value);
            }
        }

        /// <summary>
        /// Icon for the failed-reasons button, chosen in InitializeValue from the stored failed
        /// reasons and the predefined reason list.
        /// </summary>
        private string _failedImageFile;
        public string FailedImageFile
        {
            get
            {
                return _failedImageFile;
            }
            set
            {
                SetProperty(ref _failedImageFile, value);
            }
        }

        /// <summary>
        /// Icon for canvas and PDF kinds, chosen in InitializeImages: canvasgreen.png when there
        /// are images, canvasblack.png when there are none.
        /// </summary>
        private string _canvasImageFile;
        public string CanvasImageFile
        {
            get
            {
                return _canvasImageFile;
            }
            set
            {
                SetProperty(ref _canvasImageFile, value);
            }
        }

        /// <summary>
        /// Raised by UpdateData with this cell as sender, but only while DisableIncomingEvent is
        /// false. Dispose drops every subscriber.
        /// </summary>
        public event EventHandler<EventArgs> QuestionCellDataChanged;

        /// <summary>
        /// The question record this cell was built from; it is not reassigned after construction.
        /// Getters that check Contains first return a fixed default for an absent key. The others
        /// rely on the key being present.
        /// </summary>
        public DictionaryObject Source { get; }
        /// <summary>
        /// Set by UpdateImageList and reset to false by the next UpdateMutableItem. While it is
        /// set, that call writes only the image-related 'incomplete' and 'minPdfPages' fields and
        /// skips the common fields and the answer.
        /// </summary>
        private bool IsUpdatingImage { get; set; }
        /// <summary>
        /// False when the record has no 'callDependencyOnLoad' key.
        /// </summary>
        public bool CallDependencyOnLoad
        {
            get
            {
                if (!Source.Contains("callDependencyOnLoad"))
                {
                    return false;
                }

                return Source["callDependencyOnLoad"].Boolean;
            }
        }
        /// <summary>
        /// Starts true, so the setter cascade during construction raises no
        /// QuestionCellDataChanged. The owner has to set it to false before edits are reported.
        /// </summary>
        public bool DisableIncomingEvent { get; set; } = true;
        /// <summary>
        /// Copied once from 'qqii_Id' in the constructor, unlike the Id getters below, which read
        /// Source live. It is the per-question key for attachment-document image loads and saves.
        /// </summary>
        public long Qqii_Id { get; set; }
        public long Qsi_Id { get { return Source["qsi_Id"].Long; } }
        public long Qs_Id { get { return Source["qs_Id"].Long; } }
        public long Qq_Id { get { return Source["qq_Id"].Long; } }
        public string ResponsibleParty { get { return Source["party"].String; } }
        public string SectionName { get { return Source["sectionName"].String; } }
        /// <summary>
        /// Each Show*Answer getter depends on IsExpanded, so the setter re-raises all of them and
        /// recomputes ShowAnswerSection. The answer section shows only when the cell is expanded
        /// and confirm-default mode is off or ConfirmAnswerSelIndex is 2. Example: ConfirmDefAnswer
        /// true with index 1 hides it; with index 2 it shows while expanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                SetProperty(ref _isExpanded, value);
                ShowAnswerSection = _isExpanded && (!ConfirmDefAnswer || ConfirmAnswerSelIndex == 2);
                RaisePropertyChanged(nameof(IsExpanded));
                RaisePropertyChanged(nameof(ShowComment));
                RaisePropertyChanged(nameof(ShowRadioAnswer));
                RaisePropertyChanged(nameof(ShowOptionAnswer));
                RaisePropertyChanged(nameof(ShowTextAnswer));
                RaisePropertyChanged(nameof(ShowEditorAnswer));
                RaisePropertyChanged(nameof(ShowFloatAnswer));
                RaisePropertyChanged(nameof(ShowIntegerAnswer));
                RaisePropertyChanged(nameof(ShowRangeTextAnswer));
            }
        }
        /// <summary>
        /// Defaults to true. ConfirmAnswerSelIndex's setter and InitializeValue read the field
        /// directly rather than the property.
        /// </summary>
        private bool _isExpanded = true;

        /// <summary>
        /// Stored rather than computed. Only the IsExpanded and ConfirmAnswerSelIndex setters and
        /// InitializeValue recompute it, so changing ConfirmDefAnswer on its own does not.
        /// </summary>
        public bool ShowAnswerSection
        {
            get
            {
                return _showAnswerSection;
            }
            set
            {
                SetProperty(ref _showAnswerSection, value);
                RaisePropertyChanged(nameof(this.ShowAnswerSection));
            }
        }

        private bool _showAnswerSection = true;

        /// <summary>
        /// Returns 0 when the record has no 'editorHeight' key.
        /// </summary>
        public int EditorHeight
        {
            get
            {
                if (!Source.Contains("editorHeight"))
                {
                    return 0;
                }

                return Source["editorHeight"].Int;
            }
        }

        /// <summary>
        /// Returns an empty string when the record has no 'uom' key.
        /// </summary>
        public string UnitOfMeasure
        {
            get
            {
                if (!Source.Contains("uom"))
                {
                    return "";
                }

                return Source["uom"].String;
            }
        }

        /// <summary>
        /// Set in InitializeValue from the record's 'question', passed through
        /// Helpers.ConvertToSymbolCharacters.
        /// </summary>
        public string Question { get; set; }
        /// <summary>
        /// Every switch in this class dispatches on this exact, case-sensitive value. A kind a
        /// switch does not list falls through it with no effect.
        /// </summary>
        public string AnswerControl { get { return Source["answerControl"].ToString(); } }
        public string AnswerControlDisplayList { get { return Source["answerControlDisplayList"].ToString(); } }
        public string AnswerControlValueList { get { return Source["answerControlValueList"].ToString(); } }
        private bool _incomplete;
        /// <summary>
        /// Seeded from the record's 'incomplete' flag. UpdateMutableItem writes 'incomplete' into
        /// the dictionary but never sets this property, so it keeps the loaded value until
        /// something assigns it.
        /// </summary>
        public bool Incomplete
        {
            get { return _incomplete; }
            set
            {
                SetProperty(ref _incomplete, value);
                RaisePropertyChanged(nameof(this.Incomplete));
            }
        }
        /// <summary>
        /// Defaults to true when the key is absent, unlike most flags here, which default to false.
        /// </summary>
        public bool Mandatory
        {
            get
            {
                if (!Source.Contains("mandatory"))
                {
                    return true;
                }

                return Source["mandatory"].Boolean;
            }
        }
        /// <summary>
        /// Also defaults to true when 'requiredSTO' is absent.
        /// </summary>
        public bool RequiredSTO
        {
            get
            {
                if (!Source.Contains("requiredSTO"))
                {
                    return true;
                }

                return Source["requiredSTO"].Boolean;
            }
        }
        /// <summary>
        /// False unless the record has 'inspectionFailedFlag' set to true.
        /// </summary>
        public bool InspectionFailedFlag
        {
            get
            {
                return Source.Contains("inspectionFailedFlag") && Source["inspectionFailedFlag"].Boolean;
            }
        }
        /// <summary>
        /// Answer values that mark the item as failed. It is matched against the selection index in
        /// ChangeQuestionBackground and in the Update* methods, through Helpers.IsFailedItemAnswer
        /// and Helpers.IsItemOf.
        /// </summary>
        public string FailedValue
        {
            get
            {
                if (!Source.Contains("failedValue"))
                {
                    return "";
                }

                return Source["failedValue"].String;
            }
        }
        public string ShowOnFailedItems
        {
            get
            {
                if (!Source.Contains("failedValue"))
                {
                    return "";
                }

                return Source["showOnFailedItems"].String;
            }
        }
        /// <summary>
        /// Empty string when 'quickAcceptValue' is absent.
        /// </summary>
        public string QuickAcceptValue
        {
            get
            {
                if (!Source.Contains("quickAcceptValue"))
                {
                    return "";
                }

                return Source["quickAcceptValue"].String;
            }
        }
        /// <summary>
        /// Drives only the red camera icon in InitializeImages. UpdateMutableItem reads the
        /// 'requireAttachment' key from the dictionary it is writing, not this property.
        /// </summary>
        public bool RequireAttachment
        {
            get
            {
                return Source.Contains("requireAttachment") && Source["requireAttachment"].Boolean;
            }
        }
        /// <summary>
        /// This property and the target* properties below expose not-applicable and formula
        /// targeting settings as raw strings, empty when their key is absent. Nothing in this class
        /// parses them.
        /// </summary>
        public string valueToSetQuestionNA
        {
            get
            {
                if (!Source.Contains("valueToSetQuestionNA"))
                {
                    return "";
                }

                return Source["valueToSetQuestionNA"].String;
            }
        }
        public string targetNAQuestions
        {
            get
            {
                if (!Source.Contains("targetNAQuestions"))
                {
                    return "";
                }

                return Source["targetNAQuestions"].String;
            }
        }

        public string targetNASectionsByValues
        {
            get
            {
                if (!Source.Contains("targetNASectionsByValues"))
                {
                    return "";
                }

                return Source["targetNASectionsByValues"].String;
            }
        }

        public string targetQuestionValueByValues
        {
            get
            {
                if (!Source.Contains("targetQuestionValueByValues"))
                {
                    return "";
                }

                return Source["targetQuestionValueByValues"].String;
            }
        }

        public string targetNANAQuestions
        {
            get
            {
                if (!Source.Contains("targetNANAQuestions"))
                {
                    return "";
                }

                return Source["targetNANAQuestions"].String;
            }
        }
        public string targetNASections
        {
            get
            {
                if (!Source.Contains("targetNASections"))
                {
                    return "";
                }

                return Source["targetNASections"].String;
            }
        }
        public string targetFormulaQuestions
        {
            get
            {
                if (!Source.Contains("targetFormulaQuestions"))
                {
                    return "";
                }

                return Source["targetFormulaQuestions"].String;
            }
        }
        /// <summary>
        /// Reads the key 'valueToSetInspectionToFail'. Each Update* method compares the stored
        /// answer value with it to set FailedInspectionByAnswer.
        /// </summary>
        public string ValuesToFailInspection
        {
            get
            {
                if (!Source.Contains("valueToSetInspectionToFail"))
                {
                    return "";
                }

                return Source["valueToSetInspectionToFail"].String;
            }
        }
        /// <summary>
        /// Falls back to "Vertical" when the record gives no orientation.
        /// </summary>
        public string RadioOrientation
        {
            get
            {
                if (!Source.Contains("radioOrientation"))
                {
                    return "Vertical";
                }

                return Source["radioOrientation"].String;
            }
        }
        public string SubHeader
        {
            get
            {
                if (!Source.Contains("subHeader"))
                {
                    return "";
                }

                return Source["subHeader"].String;
            }
        }
        public string TgtField { get { return Source["tgtField"].ToString(); } }
        /// <summary>
        /// Set to true only by the constructor, and only when it receives a non-empty section
        /// header.
        /// </summary>
        public bool DisplaySectionHeader { get; set; }
        private string _sectionHeader;
        public string SectionHeader
        {
            get
            {
                return _sectionHeader;
            }
            set
            {
                // SetProperty is followed by an explicit raise, so a header change notifies even
                // in a path where SetProperty would not.
                SetProperty(ref _sectionHeader, value);
                RaisePropertyChanged(nameof(SectionHeader));
            }
        }
        /// <summary>
        /// Falls back to the main page width minus 120 when 'ctrlWidth' is missing or 0. Example: a
        /// 1024-wide page gives 904. It reads Application.Current.MainPage, so it needs a running
        /// app with a main page.
        /// </summary>
        public int ControlWidth
        {
            get
            {
                if (Source.Contains("ctrlWidth"))
                {
                    return Source["ctrlWidth"].Int == 0 ? (int)Application.Current.MainPage.Width - 120 : Source["ctrlWidth"].Int;
                }

                return (int)Application.Current.MainPage.Width - 120;
            }
        }
        private bool _notApplicable;
        /// <summary>
        /// Setting it recolours the frame, where not-applicable takes priority over failure, and
        /// fires UpdateData.
        /// </summary>
        public bool NotApplicable
        {
            get { return _notApplicable; }
            set
            {
                SetProperty(ref _notApplicable, value);
                ChangeFrameBorder();
                UpdateData();
            }
        }
        private bool _naSetBySys;
        /// <summary>
        /// The setter fires no UpdateData. The value reaches the record only through the next
        /// UpdateMutableItem, via UpdateCommonData.
        /// </summary>
        public bool NaSetBySys
        {
            get { return _naSetBySys; }
            set { SetProperty(ref _naSetBySys, value); }
        }

        private bool _sectionNA;
        /// <summary>
        /// ShowSection depends on this flag, so the setter raises ShowSection as well.
        /// </summary>
        public bool SectionNA
        {
            get
            {
                return _sectionNA;
            }
            set
            {
                SetProperty(ref _sectionNA, value);
                RaisePropertyChanged(nameof(ShowSection));
            }
        }

        public bool _isSectionExpanded = true;
        /// <summary>
        /// ShowSection also depends on this flag, so it is re-raised here too.
        /// </summary>
        public bool IsSectionExpanded
        {
            get
            {
                return _isSectionExpanded;
            }
            set
            {
                SetProperty(ref _isSectionExpanded, value);
                RaisePropertyChanged(nameof(ShowSection));
            }
        }

        private bool _showSection = true;
        /// <summary>
        /// Computed on each read. A section shows only when it is expanded and not marked
        /// not-applicable.
        /// </summary>
        public bool ShowSection
        {
            get
            {
                return IsSectionExpanded && !SectionNA;
            }
        }

        private bool _inspectionFailed;
        /// <summary>
        /// Setting it recolours the frame and fires UpdateData.
        /// </summary>
        public bool InspectionFailed
        {
            get { return _inspectionFailed; }
            set
            {
                SetProperty(ref _inspectionFailed, value);
                ChangeFrameBorder();
                UpdateData();
            }
        }
        private bool _failedInspectionByAnswer;
        /// <summary>
        /// Recomputed by the Update* methods while UpdateMutableItem runs, so the frame turns red
        /// as a side effect of writing the record. Its setter does not call UpdateData, so that
        /// write does not raise QuestionCellDataChanged again.
        /// </summary>
        public bool FailedInspectionByAnswer
        {
            get { return _failedInspectionByAnswer; }
            set
            {
                SetProperty(ref _failedInspectionByAnswer, value);
                ChangeFrameBorder();
            }
        }
        private bool _passToFutureInspection;
        /// <summary>
        /// Fires UpdateData. The value is persisted through UpdateCommonData.
        /// </summary>
        public bool PassToFutureInspection
        {
            get { return _passToFutureInspection; }
            set
            {
                SetProperty(ref _passToFutureInspection, value);
                UpdateData();
            }
        }
        private Color _frameBorderColor;
        /// <summary>
        /// Assigned only by ChangeFrameBorder.
        /// </summary>
        public Color FrameBorderColor
        {
            get { return _frameBorderColor; }
            set
            {
                SetProperty(ref _frameBorderColor, value);
                RaisePropertyChanged(nameof(FrameBorderColor));
            }
        }
        private int _frameBorderWidth;
        /// <summary>
        /// Assigned only by ChangeFrameBorder: 10 for not-applicable or failed cells, 6 otherwise.
        /// </summary>
        public int FrameBorderWidth
        {
            get { return _frameBorderWidth; }
            set
            {
                SetProperty(ref _frameBorderWidth, value);
                RaisePropertyChanged(nameof(FrameBorderWidth));
            }
        }
        private Color _questionBackground = Color.White;
        /// <summary>
        /// Starts white. ChangeQuestionBackground changes it only for Radio, Dropdown and
        /// DropdownWithOther kinds.
        /// </summary>
        public Color QuestionBackground
        {
            get { return _questionBackground; }
            set
            {
                SetProperty(ref _questionBackground, value);
                RaisePropertyChanged(nameof(QuestionBackground));
            }
        }

        private Color _questionBarBackground = Color.White;
        /// <summary>
        /// Status strip colour, set through SetQuestionBarBackground.
        /// </summary>
        public Color QuestionBarBackground
        {
            get { return _questionBarBackground; }
            set
            {
                SetProperty(ref _questionBarBackground, value);
                RaisePropertyChanged(nameof(QuestionBarBackground));
            }
        }

        private bool _checkValue;
        /// <summary>
        /// Checkbox answer. The setter fires UpdateData.
        /// </summary>
        public bool CheckValue
        {
            get { return _checkValue; }
            set
            {
                SetProperty(ref _checkValue, value);
                UpdateData();
            }
        }
        private string _textValue;
        /// <summary>
        /// Holds the answer for text-like kinds and the selected label for Radio and GridRadio. The
        /// setter neither recolours nor fires UpdateData; SetAnswerAutomatically calls UpdateData
        /// itself after assigning it. UpdateRadio writes the backing field directly and raises the
        /// change afterwards.
        /// </summary>
        public string TextValue
        {
            get { return _textValue; }
            set
            {
                SetProperty(ref _textValue, value);
                RaisePropertyChanged(nameof(TextValue));
            }
        }
        private float? _floatValue;
        /// <summary>
        /// Mirrors every assignment into FloatValueReadOnly, whose setter recolours the status bar.
        /// No UpdateData is fired.
        /// </summary>
        public float? FloatValue
        {
            get { return _floatValue; }
            set
            {
                SetProperty(ref _floatValue, value);
                FloatValueReadOnly = value;
            }
        }
        private float? _floatValueReadOnly;
        public float? FloatValueReadOnly
        {
            get { return _floatValueReadOnly; }
            set
            {
                SetProperty(ref _floatValueReadOnly, value);
                RaisePropertyChanged(nameof(FloatValueReadOnly));
                ChangeQuestionBarBackground();
            }
        }
        private int? _integerValue;
        /// <summary>
        /// Mirrors into IntegerValueReadOnly in the same way, which also recolours the status bar.
        /// </summary>
        public int? IntegerValue
        {
            get { return _integerValue; }
            set
            {
                SetProperty(ref _integerValue, value);
                IntegerValueReadOnly = value;
            }
        }
        private int? _integerValueReadOnly;
        public int? IntegerValueReadOnly
        {
            get { return _integerValueReadOnly; }
            set
            {
                SetProperty(ref _integerValueReadOnly, value);
                RaisePropertyChanged(nameof(IntegerValueReadOnly));
                ChangeQuestionBarBackground();
            }
        }
        private byte[] _binaryValue;
        /// <summary>
        /// For Signature cells, InitializeValue fills this from the first image when that image is
        /// not marked deleted.
        /// </summary>
        public byte[] BinaryValue
        {
            get { return _binaryValue; }
            set
            {
                SetProperty(ref _binaryValue, value);
                RaisePropertyChanged(nameof(BinaryValue));
            }
        }
        private string _questionText;
        /// <summary>
        /// Used by UserDefined cells: loaded from the record's 'question' and written back to it by
        /// UpdateMutableItem.
        /// </summary>
        public string QuestionText
        {
            get
            {
                return _questionText;
            }
            set
            {
                _questionText = value;
                RaisePropertyChanged(nameof(QuestionText));
            }
        }
        private string _otherOptionText;
        /// <summary>
        /// Raises no notification. UpdateMutableItem writes it to 'otherOptionText' for
        /// DropdownWithOther and Multi-Select kinds.
        /// </summary>
        public string OtherOptionText
        {
            get
            {
                return _otherOptionText;
            }
            set
            {
                _otherOptionText = value;
            }
        }
        private string _editorText = "";
        /// <summary>
        /// Answer text for Editor and Timestamp kinds, and the resolved label for dropdowns. The
        /// setter recolours the bar but fires no UpdateData.
        /// </summary>
        public string EditorText
        {
            get
            {
                return _editorText;
            }
            set
            {
                _editorText = value;
                RaisePropertyChanged(nameof(EditorText));
                ChangeQuestionBarBackground();
            }
        }
        private string _editorTextReadOnly = "";
        /// <summary>
        /// Read-only summary label for dropdowns and multi-select. ShowOptionAnswer and the
        /// dropdown status-bar test check whether it is non-empty.
        /// </summary>
        public string EditorTextReadOnly
        {
            get
            {
                return _editorTextReadOnly;
            }
            set
            {
                _editorTextReadOnly = value;
                RaisePropertyChanged(nameof(EditorTextReadOnly));
            }
        }
        private string _rangeTextFrom = string.Empty;
        /// <summary>
        /// Both range fields start as empty strings. UpdateMutableItem trims them before joining
        /// them as "from|to".
        /// </summary>
        public string RangeTextFrom
        {
            get
            {
                return _rangeTextFrom;
            }
            set
            {
                _rangeTextFrom = value;
                RaisePropertyChanged(nameof(RangeTextFrom));
                ChangeQuestionBarBackground();
            }
        }
        private string _rangeTextTo = string.Empty;
        public string RangeTextTo
        {
            get
            {
                return _rangeTextTo;
            }
            set
            {
                _rangeTextTo = value;
                RaisePropertyChanged(nameof(RangeTextTo));
                ChangeQuestionBarBackground();
            }
        }
        private string _commentText = "";
        /// <summary>
        /// Written to 'commentText' by UpdateCommonData. ShowComment checks whether it is empty.
        /// </summary>
        public string CommentText
        {
            get
            {
                return _commentText;
            }
            set
            {
                SetProperty(ref _commentText, value);
                RaisePropertyChanged(nameof(CommentText));
            }
        }
        private bool _confirmDefAnswer;
        /// <summary>
        /// Turns on confirm-default mode, in which the answer section stays hidden unless
        /// ConfirmAnswerSelIndex is 2.
        /// </summary>
        public bool ConfirmDefAnswer
        {
            get
            {
                return _confirmDefAnswer;
            }
            set
            {
                SetProperty(ref _confirmDefAnswer, value);
                RaisePropertyChanged(nameof(ConfirmDefAnswer));
            }
        }
        private int _confirmAnswerSelIndex;
        /// <summary>
        /// Index into ConfirmChoices, where 0 means unanswered, 1 means confirm yes and 2 means
        /// confirm no. The setter does the same visibility recomputation as IsExpanded and also
        /// fires UpdateData. UpdateCommonData persists the index.
        /// </summary>
        public int ConfirmAnswerSelIndex
        {
            get
            {
                return _confirmAnswerSelIndex;
            }
            set
            {
                SetProperty(ref _confirmAnswerSelIndex, value);
                RaisePropertyChanged(nameof(ConfirmAnswerSelIndex));
                ShowAnswerSection = _isExpanded && (!ConfirmDefAnswer || ConfirmAnswerSelIndex == 2);
                RaisePropertyChanged(nameof(IsExpanded));
                RaisePropertyChanged(nameof(ShowComment));
                RaisePropertyChanged(nameof(ShowRadioAnswer));
                RaisePropertyChanged(nameof(ShowOptionAnswer));
                RaisePropertyChanged(nameof(ShowTextAnswer));
                RaisePropertyChanged(nameof(ShowEditorAnswer));
                RaisePropertyChanged(nameof(ShowFloatAnswer));
                RaisePropertyChanged(nameof(ShowIntegerAnswer));
                RaisePropertyChanged(nameof(ShowRangeTextAnswer));
                UpdateData();
            }
        }
        private List<string> _confirmChoices;
        /// <summary>
        /// Replaced in InitializeValue by a fixed three-item list. Only index 2 opens the answer
        /// section.
        /// </summary>
        public List<string> ConfirmChoices
        {
            get
            {
                return _confirmChoices;
            }
            set
            {
                _confirmChoices = value;
            }
        }
        /// <summary>
        /// This flag and the Show*Answer flags below drive a compact read-only summary while the
        /// full answer section is hidden. Each needs the cell to be collapsed, or confirm-default
        /// mode to be on with a choice other than 2, plus a non-empty value; &amp;&amp; binds
        /// tighter than ||. Example: a collapsed cell with the comment "ok" shows the comment
        /// summary.
        /// </summary>
        public bool ShowComment
        {
            get
            {
                return (!IsExpanded || _confirmDefAnswer == true && _confirmAnswerSelIndex != 2) && !string.IsNullOrEmpty(this.CommentText);
            }
        }
        public bool ShowOptionAnswer
        {
            get
            {
                return (!IsExpanded || _confirmDefAnswer == true && _confirmAnswerSelIndex != 2) && !string.IsNullOrEmpty(this.EditorTextReadOnly);
            }
        }
        public bool ShowTextAnswer
        {
            get
            {
                return (!IsExpanded || _confirmDefAnswer == true && _confirmAnswerSelIndex != 2) && !string.IsNullOrEmpty(this.TextValue);
            }
        }
        public bool ShowEditorAnswer
        {
            get
            {
                return (!IsExpanded || _confirmDefAnswer == true && _confirmAnswerSelIndex != 2) && !string.IsNullOrEmpty(this.EditorText);
            }
        }
        public bool ShowFloatAnswer
        {
            get
            {
                // Same condition written as a ternary: when it holds, the result is whether
                // FloatValue has a value; otherwise false.
                return !IsExpanded || _confirmDefAnswer == true && _confirmAnswerSelIndex != 2 ? FloatValue.HasValue : false;
            }
        }
        public bool ShowIntegerAnswer
        {
            get
            {
                return !IsExpanded || _confirmDefAnswer == true && _confirmAnswerSelIndex != 2 ? IntegerValue.HasValue : false;
            }
        }
        public bool ShowRadioAnswer
        {
            get
            {
                // Here selection index 0 counts as no answer.
                return (!IsExpanded || _confirmDefAnswer == true && _confirmAnswerSelIndex != 2) && RadioButtonSelection != 0;
            }
        }
        public bool ShowRangeTextAnswer
        {
            get
            {
                return (!IsExpanded || _confirmDefAnswer == true && _confirmAnswerSelIndex != 2) && (!string.IsNullOrEmpty(RangeTextFrom) || !string.IsNullOrEmpty(RangeTextTo));
            }
        }
        private List<string> _choices;
        /// <summary>
        /// Filled by the Initialize* methods. Radio, GridRadio and GridLabel keep only the label
        /// before '|', while the dropdown and multi-select kinds keep each raw display entry.
        /// </summary>
        public List<string> Choices
        {
            get
            {
                return _choices;
            }
            set
            {
                _choices = value;
            }
        }
        /// <summary>
        /// Loaded from 'predefinedCommentList'. It is an empty list, not null, when the record has
        /// none.
        /// </summary>
        public List<string> PredefinedComments { get; set; }
        public List<string> PredefinedFailedReasons { get; set; }
        private int _radioButtonSelection;
        /// <summary>
        /// Once initialised, this is a row index into 'answerControlDisplayList'; -1 means nothing
        /// is chosen for dropdown and grid kinds. The setter does not use SetProperty, so every
        /// assignment recolours, notifies and fires UpdateData, even when the value is unchanged.
        /// </summary>
        public int RadioButtonSelection
        {
            get
            {
                return _radioButtonSelection;
            }
            set
            {
                _radioButtonSelection = value;
                ChangeQuestionBackground();
                ChangeQuestionBarBackground();
                RaisePropertyChanged(nameof(RadioButtonSelection));
                UpdateData();
            }
        }
        private string _failedReasons;
        /// <summary>
        /// Pipe-separated reasons. The setter fires UpdateData but does not refresh
        /// FailedReasonCount; call UpdateFailedReasonCount for that.
        /// </summary>
        public string FailedReasons
        {
            get
            {
                return _failedReasons;
            }
            set
            {
                _failedReasons = value;
                UpdateData();
            }
        }
        private byte[] _imageData;
        /// <summary>
        /// Setting ImageData or pdfData fires UpdateData. UpdateMutableItem does not read either
        /// one.
        /// </summary>
        public byte[] ImageData
        {
            get
            {
                return _imageData;
            }
            set
            {
                SetProperty(ref _imageData, value);
                UpdateData();
            }
        }
        private byte[] _pdfData;
        public byte[] pdfData
        {
            get
            {
                return _pdfData;
            }
            set
            {
                SetProperty(ref _pdfData, value);
                UpdateData();
            }
        }

        private int _minPdfPages;
        /// <summary>
        /// Loaded from 'minPdfPages' for Pdf cells and written back on each UpdateMutableItem of a
        /// Pdf cell.
        /// </summary>
        public int MinPdfPages
        {
            get
            {
                return _minPdfPages;
            }
            set
            {
                SetProperty(ref _minPdfPages, value);
            }
        }

        private int _pdfListViewHeight;
        public int PdfListViewHeight
        {
            get
            {
                return _pdfListViewHeight;
            }
            set
            {
                SetProperty(ref _pdfListViewHeight, value);
            }
        }

        private ObservableCollection<MediaInfo> _images;
        /// <summary>
        /// UpdateImageList marks a removed entry Deleted instead of dropping it from this
        /// collection, so active counts go through Helpers.GetActiveImageCount.
        /// </summary>
        public ObservableCollection<MediaInfo> Images
        {
            get
            {
                return _images;
            }
            set
            {
                SetProperty(ref _images, value);
            }
        }
        private string _failedReasonCount;
        /// <summary>
        /// Display text such as "F2", built by UpdateFailedReasonCount.
        /// </summary>
        public string FailedReasonCount
        {
            get
            {
                return _failedReasonCount;
            }
            set
            {
                SetProperty(ref _failedReasonCount, value);
            }
        }
        private string _imageCount;
        /// <summary>
        /// Display text such as "3 Images", counting only active images.
        /// </summary>
        public string ImageCount
        {
            get
            {
                return _imageCount;
            }
            set
            {
                SetProperty(ref _imageCount, value);
            }
        }
        private MediaInfo _selectedImage;
        /// <summary>
        /// A pending media change whose Mode is "insert", "delete" or "update". UpdateMutableItem
        /// applies it and then sets this back to null. UpdateImageList reads its Mode without a
        /// null check, so it must be set before that call.
        /// </summary>
        public MediaInfo SelectedImage
        {
            get
            {
                return _selectedImage;
            }
            set
            {
                SetProperty(ref _selectedImage, value);
            }
        }
        private bool _valueSetValueWarning;
        public bool ValueSetValueWarning
        {
            get
            {
                return _valueSetValueWarning;
            }
            set
            {
                SetProperty(ref _valueSetValueWarning, value);
            }
        }

        /// <summary>
        /// Source stays null, so only members that do not read Source are usable on an instance
        /// built this way.
        /// </summary>
        public QuestionCellModel()
        {
        }

        public int ImageViewCellHeight = 39;
        public int PdfViewCellHeight = 39;
        /// <summary>
        /// Fixed height of 160, independent of the record.
        /// </summary>
        public int CommentHeight { get { return 160; } }

        /// <summary>
        /// Order matters here. Source comes first because everything reads it. Qqii_Id and Images
        /// must exist before InitializeImages, and images load before InitializeValue because the
        /// Signature branch reads Images[0]. Colours come last, once the answers are in place. The
        /// IsExpanded setter runs before the confirm fields are loaded, so InitializeValue
        /// recomputes _showAnswerSection.
        /// </summary>
        public QuestionCellModel(DictionaryObject source, string sectionHeader = "", bool isExpanded = true, bool isSectionNA = false)
        {
            Source = source;
            IsExpanded = isExpanded;
            Images = new ObservableCollection<MediaInfo>();
            Qqii_Id = Source["qqii_Id"].Long;

            InitializeImages();
            InitializeValue();

            if (!string.IsNullOrEmpty(sectionHeader))
            {
                DisplaySectionHeader = true;
                SectionHeader = sectionHeader;
            }
            SectionNA = isSectionNA;
            ChangeFrameBorder();
            ChangeQuestionBackground();
            ChangeQuestionBarBackground();
        }

        public void RefreshSectionHeader()
        {
            RaisePropertyChanged(nameof(SectionHeader));
        }

        /// <summary>
        /// Priority order: not-applicable gives #ffdf75 at width 10; otherwise a manual or
        /// answer-driven failure gives red at width 10; otherwise white at width 6.
        /// </summary>
        private void ChangeFrameBorder()
        {
            if (NotApplicable)
            {
                FrameBorderColor = Color.FromHex("#ffdf75");
                FrameBorderWidth = 10;
            }
            else if (InspectionFailed || FailedInspectionByAnswer)
            {
                FrameBorderColor = Color.Red;
                FrameBorderWidth = 10;
            }
            else
            {
                FrameBorderColor = Color.White;
                FrameBorderWidth = 6;
            }
        }
        /// <summary>
        /// Only choice kinds are tinted. They get #ffb7bf when Helpers.IsFailedItemAnswer reports
        /// that the selection index is in FailedValue, and white otherwise.
        /// </summary>
        private void ChangeQuestionBackground()
        {
            switch (AnswerControl)
            {
                case "Radio":
                case "Dropdown":
                case "DropdownWithOther":
                    if (Helpers.IsFailedItemAnswer(RadioButtonSelection, FailedValue))
                    {
                        QuestionBackground = Color.FromHex("#ffb7bf");
                    }
                    else
                    {
                        QuestionBackground = Color.White;
                    }
                    break;
            }
        }
        /// <summary>
        /// Chooses an "answered" test for each kind: a non-zero index for Radio, a non-empty label
        /// for dropdowns, a non-empty text, or a nullable value that is set. Only the choice kinds
        /// can report a failure. Kinds not listed keep their current bar colour.
        /// </summary>
        private void ChangeQuestionBarBackground()
        {
            switch (AnswerControl)
            {
                case "Radio":
                    SetQuestionBarBackground(Helpers.IsFailedItemAnswer(RadioButtonSelection, FailedValue), RadioButtonSelection != 0);
                    break;
                case "Dropdown":
                case "DropdownWithOther":
                    SetQuestionBarBackground(Helpers.IsFailedItemAnswer(RadioButtonSelection, FailedValue), !string.IsNullOrEmpty(this.EditorTextReadOnly));
                    break;
                case "Textbox":
                    SetQuestionBarBackground(false, !string.IsNullOrEmpty(this.TextValue));
                    break;
                case "Editor":
                    SetQuestionBarBackground(false, !string.IsNullOrEmpty(this.EditorText));
                    break;
                case "Float":
                    SetQuestionBarBackground(false, this.FloatValue.HasValue);
                    break;
                case "Number":
                    SetQuestionBarBackground(false, this.IntegerValue.HasValue);
                    break;
                case "Range-Text":
                    SetQuestionBarBackground(false, !string.IsNullOrEmpty(this.RangeTextFrom) || !string.IsNullOrEmpty(this.RangeTextTo));
                    break;
            }
        }

        /// <summary>
        /// A failure outranks an answer: failed gives #ffb7bf, answered gives green, anything else
        /// gives white.
        /// </summary>
        private void SetQuestionBarBackground(bool failed, bool answered)
        {
            if (failed)
            {
                QuestionBarBackground = Color.FromHex("#ffb7bf");
            }
            else if (answered)
            {
                QuestionBarBackground = Color.Green;
            }
            else
            {
                QuestionBarBackground = Color.White;
            }
        }
        /// <summary>
        /// Counts pipe-separated pieces, including empty ones. Example: "a|b|c" gives "F3" and
        /// "a||b" also gives "F3"; a null or empty value gives "F0".
        /// </summary>
        public void UpdateFailedReasonCount()
        {
            if (string.IsNullOrEmpty(this.FailedReasons))
            {
                FailedReasonCount = "F0";
            }
            else
            {
                var tmpFailedReasons = FailedReasons.Split("|");
                FailedReasonCount = "F" + tmpFailedReasons.Length.ToString();
            }
        }
        /// <summary>
        /// Sets the image-only flag for the next UpdateMutableItem, marks a pending delete on the
        /// MediaInfo itself, refreshes the count label and then notifies listeners. SelectedImage
        /// stays set, so UpdateMutableItem can apply it to the stored files.
        /// </summary>
        public void UpdateImageList()
        {
            this.IsUpdatingImage = true;
            if (SelectedImage.Mode == "delete")
            {
                SelectedImage.Deleted = true;
            }

            ImageCount = Helpers.GetActiveImageCount(Images).ToString() + " Images";

            UpdateData();
        }
        /// <summary>
        /// When display entries are "label|id" pairs, the id of the selected row is stored as the
        /// answer. Example: ["Good|10","Bad|20"] with selection 1 stores 20. 'itemFailed' is tested
        /// on the row index, while the failed-inspection check uses the id. A selection of -1 takes
        /// the plain-index branch and marks the item incomplete.
        /// </summary>
        private void UpdateGridRadio(MutableDictionaryObject mutableItem)
        {
            var list = Source["answerControlDisplayList"].Array;
            var tmpChoice = list[0].String.Split('|');
            if (tmpChoice.Length > 1 && RadioButtonSelection >= 0)
            {
                tmpChoice = list[RadioButtonSelection].String.Split('|');
                mutableItem.SetInt("answer", int.Parse(tmpChoice[1]));
                mutableItem.SetBoolean("itemFailed", Helpers.IsItemOf(RadioButtonSelection, FailedValue));
                FailedInspectionByAnswer = Helpers.IsItemOf(int.Parse(tmpChoice[1]), ValuesToFailInspection);
                mutableItem.SetBoolean("failedInspectionByAnswer", FailedInspectionByAnswer);
            }
            else
            {
                mutableItem.SetInt("answer", RadioButtonSelection);
                mutableItem.SetBoolean("itemFailed", Helpers.IsItemOf(RadioButtonSelection, FailedValue));
                FailedInspectionByAnswer = Helpers.IsItemOf(RadioButtonSelection, ValuesToFailInspection);
                mutableItem.SetBoolean("failedInspectionByAnswer", FailedInspectionByAnswer);
            }
            var incomplete = RadioButtonSelection == -1;
            mutableItem.SetBoolean("incomplete", incomplete);
        }
        /// <summary>
        /// Same id mapping as the grid version, plus it refreshes _textValue to the chosen label
        /// and raises TextValue once at the end. Here a selection of 0, not -1, marks the item
        /// incomplete.
        /// </summary>
        private void UpdateRadio(MutableDictionaryObject mutableItem)
        {
            var list = Source["answerControlDisplayList"].Array;
            var tmpChoice = list[0].String.Split('|');
            if (tmpChoice.Length > 1)
            {
                tmpChoice = list[RadioButtonSelection].String.Split('|');
                mutableItem.SetInt("answer", int.Parse(tmpChoice[1]));
                mutableItem.SetBoolean("itemFailed", Helpers.IsItemOf(RadioButtonSelection, FailedValue));
                FailedInspectionByAnswer = Helpers.IsItemOf(int.Parse(tmpChoice[1]), ValuesToFailInspection);
                mutableItem.SetBoolean("failedInspectionByAnswer", FailedInspectionByAnswer);
                _textValue = tmpChoice[0];
            }
            else
            {
                mutableItem.SetInt("answer", RadioButtonSelection);
                mutableItem.SetBoolean("itemFailed", Helpers.IsItemOf(RadioButtonSelection, FailedValue));
                FailedInspectionByAnswer = Helpers.IsItemOf(RadioButtonSelection, ValuesToFailInspection);
                mutableItem.SetBoolean("failedInspectionByAnswer", FailedInspectionByAnswer);
                _textValue = list[RadioButtonSelection].String;
            }
            mutableItem.SetBoolean("incomplete", RadioButtonSelection == 0);
            RaisePropertyChanged(nameof(TextValue));
        }
        /// <summary>
        /// With id-bearing entries and no selection (-1), no answer is written and only
        /// 'incomplete' is set to true. Entries without ids store the raw index.
        /// </summary>
        private void UpdateDropdown(MutableDictionaryObject mutableItem)
        {
            var list = Source["answerControlDisplayList"].Array;
            var tmpChoice = list[0].String.Split('|');
            if (tmpChoice.Length > 1)
            {
                if (RadioButtonSelection >= 0)
                {
                    tmpChoice = list[RadioButtonSelection].String.Split('|');
                    mutableItem.SetInt("answer", int.Parse(tmpChoice[1]));
                    mutableItem.SetBoolean("itemFailed", Helpers.IsItemOf(RadioButtonSelection, FailedValue));
                    FailedInspectionByAnswer = Helpers.IsItemOf(int.Parse(tmpChoice[1]), ValuesToFailInspection);
                    mutableItem.SetBoolean("failedInspectionByAnswer", FailedInspectionByAnswer);
                }
            }
            else
            {
                mutableItem.SetInt("answer", RadioButtonSelection);
                mutableItem.SetBoolean("itemFailed", Helpers.IsItemOf(RadioButtonSelection, FailedValue));
                FailedInspectionByAnswer = Helpers.IsItemOf(RadioButtonSelection, ValuesToFailInspection);
                mutableItem.SetBoolean("failedInspectionByAnswer", FailedInspectionByAnswer);
            }
            var incomplete = RadioButtonSelection == -1;
            mutableItem.SetBoolean("incomplete", incomplete);
        }
        /// <summary>
        /// Same rules as UpdateDropdown, and OtherOptionText is always saved alongside the answer.
        /// </summary>
        private void UpdateDropdownWithOther(MutableDictionaryObject mutableItem)
        {
            var list = Source["answerControlDisplayList"].Array;
            var tmpChoice = list[0].String.Split('|');
            if (tmpChoice.Length > 1)
            {
                if (RadioButtonSelection >= 0)
                {
                    tmpChoice = list[RadioButtonSelection].String.Split('|');
                    mutableItem.SetInt("answer", int.Parse(tmpChoice[1]));
                    mutableItem.SetBoolean("itemFailed", Helpers.IsItemOf(RadioButtonSelection, FailedValue));
                    FailedInspectionByAnswer = Helpers.IsItemOf(int.Parse(tmpChoice[1]), ValuesToFailInspection);
                    mutableItem.SetBoolean("failedInspectionByAnswer", FailedInspectionByAnswer);
                }
            }
            else
            {
                mutableItem.SetInt("answer", RadioButtonSelection);
                mutableItem.SetBoolean("itemFailed", Helpers.IsItemOf(RadioButtonSelection, FailedValue));
                FailedInspectionByAnswer = Helpers.IsItemOf(RadioButtonSelection, ValuesToFailInspection);
                mutableItem.SetBoolean("failedInspectionByAnswer", FailedInspectionByAnswer);
            }
            mutableItem.SetString("otherOptionText", OtherOptionText);
            mutableItem.SetBoolean("incomplete", RadioButtonSelection == -1);
        }
        /// <summary>
        /// TextValue holds pipe-separated option ids. Example: "3|7" yields two ids; the item is
        /// failed if either id is in FailedValue, and incomplete only when no id is left after
        /// empty pieces are removed. The answer string is stored unchanged and the other text goes
        /// in its own field.
        /// </summary>
        private void UpdateMultiSelect(MutableDictionaryObject mutableItem)
        {
            var selectedIds = (TextValue ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            mutableItem.SetString("answer", TextValue);
            mutableItem.SetBoolean("itemFailed", selectedIds.Any(id => Helpers.IsItemOf(id, FailedValue)));
            FailedInspectionByAnswer = selectedIds.Any(id => Helpers.IsItemOf(id, ValuesToFailInspection));
            mutableItem.SetBoolean("failedInspectionByAnswer", FailedInspectionByAnswer);
            mutableItem.SetString("otherOptionText", OtherOptionText);
            mutableItem.SetBoolean("incomplete", selectedIds.Length == 0);
        }
        /// <summary>
        /// With no value, the answer becomes an empty string and the item is incomplete.
        /// 'failedInspectionByAnswer' and FailedInspectionByAnswer keep whatever they held before.
        /// </summary>
        private void UpdateFloat(MutableDictionaryObject mutableItem)
        {
            if (this.FloatValue.HasValue)
            {
                mutableItem.SetFloat("answer", this.FloatValue.Value);
                mutableItem.SetBoolean("incomplete", string.IsNullOrEmpty(this.FloatValue.Value.ToString()));
                FailedInspectionByAnswer = Helpers.IsItemOf((float)this.FloatValue, ValuesToFailInspection);
                mutableItem.SetBoolean("failedInspectionByAnswer", FailedInspectionByAnswer);
            }
            else
            {
                mutableItem.SetString("answer", "");
                mutableItem.SetBoolean("incomplete", true);
            }
        }
        private void UpdateTextbox(MutableDictionaryObject mutableItem)
        {
            mutableItem.SetString("answer", this.TextValue);
            mutableItem.SetBoolean("incomplete", string.IsNullOrEmpty(this.TextValue));
            FailedInspectionByAnswer = Helpers.IsItemOf(this.TextValue, ValuesToFailInspection);
            mutableItem.SetBoolean("failedInspectionByAnswer", FailedInspectionByAnswer);
        }
        /// <summary>
        /// A checkbox is always complete, because false counts as an answer.
        /// </summary>
        private void UpdateCheckbox(MutableDictionaryObject mutableItem)
        {
            mutableItem.SetBoolean("answer", this.CheckValue);
            mutableItem.SetBoolean("incomplete", false);
        }
        /// <summary>
        /// Same shape as UpdateFloat, but a present integer always counts as complete.
        /// </summary>
        private void UpdateNumber(MutableDictionaryObject mutableItem)
        {
            if (this.IntegerValue.HasValue)
            {
                mutableItem.SetInt("answer", this.IntegerValue.Value);
                mutableItem.SetBoolean("incomplete", false);
                FailedInspectionByAnswer = Helpers.IsItemOf((int)this.IntegerValue, ValuesToFailInspection);
                mutableItem.SetBoolean("failedInspectionByAnswer", FailedInspectionByAnswer);
            }
            else
            {
                mutableItem.SetString("answer", "");
                mutableItem.SetBoolean("incomplete", true);
            }
        }
        /// <summary>
        /// 'answer' is a newest-first history array. A new entry is inserted at position 0 only
        /// when the array is empty or differs from the current top after removing "user: " and
        /// "sys: " and trimming. Example: top "user: 10:00" and EditorText "10:00" add nothing, and
        /// 'incomplete' is left unchanged.
        /// </summary>
        private void UpdateTimestamp(MutableDictionaryObject mutableItem)
        {
            var answer = mutableItem.GetArray("answer");
            if (answer == null)
            {
                answer = new MutableArrayObject();
            }
            var topCell = answer.Count > 0 ? answer.GetString(0) : "";
            if (answer.Count <= 0 || topCell.Replace("user: ", "").Replace("sys: ", "").Trim() != this.EditorText.Replace("user: ", "").Replace("sys: ", "").Trim())
            {
                answer.InsertString(0, this.EditorText.Trim());
                mutableItem.SetArray("answer", answer);
                mutableItem.SetBoolean("incomplete", false);
            }
        }
        /// <summary>
        /// Fields written for every kind. 'timestamp' is set to local DateTime.Now except when
        /// writing from the submit view.
        /// </summary>
        private void UpdateCommonData(MutableDictionaryObject mutableItem, bool isSubmitView = false)
        {
            mutableItem.SetBoolean("na", NotApplicable);
            mutableItem.SetBoolean("naSetBySys", NaSetBySys);
            mutableItem.SetString("commentText", CommentText);
            mutableItem.SetBoolean("inspectionFailed", InspectionFailed);
            mutableItem.SetBoolean("passToFutureInspection", PassToFutureInspection);
            mutableItem.SetString("failedReasons", FailedReasons);
            mutableItem.SetInt("confirmAnswerSelIndex", ConfirmAnswerSelIndex);
            if (!isSubmitView)
            {
                mutableItem.SetDate("timestamp", DateTime.Now);
            }
        }
        /// <summary>
        /// Works on question.ToMutable() and returns it; Source itself is not written. The normal
        /// path writes common fields and the per-kind answer, while the image-only path, chosen by
        /// IsUpdatingImage, updates only completeness. Afterwards the attachment requirement is
        /// enforced and any pending SelectedImage is applied to the 'files' array or the attachment
        /// document.
        /// </summary>
        public MutableDictionaryObject UpdateMutableItem(DictionaryObject question, bool isSubmitView = false)
        {
            var mutableItem = question.ToMutable();
            if (!IsUpdatingImage)
            {
                UpdateCommonData(mutableItem, isSubmitView);

                switch (AnswerControl)
                {
                    case "Radio":
                        UpdateRadio(mutableItem);
                        break;
                    case "GridRadio":
                        UpdateGridRadio(mutableItem);
                        break;
                    case "Dropdown":
                        UpdateDropdown(mutableItem);
                        break;
                    case "DropdownWithOther":
                        UpdateDropdownWithOther(mutableItem);
                        break;
                    case "Multi-Select":
                        UpdateMultiSelect(mutableItem);
                        break;
                    case "Textbox":
                        UpdateTextbox(mutableItem);
                        break;
                    case "Float":
                        UpdateFloat(mutableItem);
                        break;
                    case "Checkbox":
                        UpdateCheckbox(mutableItem);
                        break;
                    case "Number":
                        UpdateNumber(mutableItem);
                        break;
                    case "Formula":
                        // Formula answers are written from FloatValue.Value, so FloatValue must
                        // hold a value when this runs.
                        mutableItem.SetFloat("answer", this.FloatValue.Value);
                        mutableItem.SetBoolean("incomplete", string.IsNullOrEmpty(this.FloatValue.Value.ToString()));
                        break;
                    case "DynamicExpr-Bool":
                    case "DynamicExpr-Text":
                    case "DynamicExpr-Lookup":
                        mutableItem.SetString("answer", this.TextValue);
                        mutableItem.SetBoolean("incomplete", string.IsNullOrEmpty(this.TextValue));
                        mutableItem.SetBoolean("itemFailed", Helpers.IsItemOf(TextValue, FailedValue));
                        FailedInspectionByAnswer = Helpers.IsItemOf(this.TextValue, ValuesToFailInspection);
                        mutableItem.SetBoolean("failedInspectionByAnswer", FailedInspectionByAnswer);
                        break;
                    case "Editor":
                        mutableItem.SetString("answer", this.EditorText);
                        mutableItem.SetBoolean("incomplete", string.IsNullOrEmpty(this.EditorText));
                        break;
                    case "Range-Text":
                        // Example: RangeTextFrom " 5 " and RangeTextTo "10" store "5|10". Either
                        // side being blank after trimming marks the item incomplete.
                        var answerRange = this.RangeTextFrom.Trim() + "|" + this.RangeTextTo.Trim();
                        mutableItem.SetString("answer", answerRange);
                        mutableItem.SetBoolean("incomplete", string.IsNullOrEmpty(this.RangeTextFrom.Trim()) || string.IsNullOrEmpty(this.RangeTextTo.Trim()));
                        break;
                    // UserDefined questions carry their own question text, so it is written back
                    // alongside the answer.
                    case "UserDefined":
                        mutableItem.SetString("question", QuestionText);
                        mutableItem.SetString("answer", this.TextValue);
                        mutableItem.SetBoolean("incomplete", string.IsNullOrEmpty(this.TextValue));
                        break;
                    case "Image":
                    case "Canvas":
                        mutableItem.SetBoolean("incomplete", Helpers.GetActiveImageCount(Images) <= 0);
                        break;
                    case "Pdf":
                        mutableItem.SetInt("minPdfPages", MinPdfPages);
                        mutableItem.SetBoolean("incomplete", Helpers.GetActiveImageCount(Images) <= 0);
                        break;
                    case "CanvasToPdf":
                        mutableItem.SetBoolean("incomplete", Helpers.GetActiveImageCount(Images) <= 0);
                        break;
                    case "Timestamp":
                        UpdateTimestamp(mutableItem);
                        break;
                    case "Signature":
                        mutableItem.SetBoolean("incomplete", Helpers.GetActiveImageCount(Images) == 0);
                        break;
                }
            }
            else
            {
                switch (AnswerControl)
                {
                    case "Canvas":
                        mutableItem.SetBoolean("incomplete", (Helpers.GetActiveImageCount(Images) <= 0));
                        break;
                    case "Pdf":
                        mutableItem.SetInt("minPdfPages", MinPdfPages);
                        mutableItem.SetBoolean("incomplete", Images.Count <= 0);
                        break;
                    case "CanvasToPdf":
                        mutableItem.SetBoolean("incomplete", Images.Count <= 0);
                        break;
                }
            }
            // Cleared here so the next call takes the full path again.
            IsUpdatingImage = false;

            // Read from the dictionary being written. Whenever it is set and no active image
            // exists, 'incomplete' is forced true, overriding what the per-kind step wrote.
            if (mutableItem.GetBoolean("requireAttachment"))
            {
                if (Helpers.GetActiveImageCount(Images) <= 0)
                {
                    mutableItem.SetBoolean("incomplete", true);
                }
            }
            if (SelectedImage != null)
            {
                if (AnswerControl == "Image" || AnswerControl == "Canvas")
                {
                    mutableItem.SetBoolean("incomplete", Helpers.GetActiveImageCount(Images) <= 0);
                }

                // In attachment-document mode, media is saved through Helpers.SaveQuestionImages
                // under a document id built from the prefix and the project's Qqi_Id. Otherwise
                // the change is applied to the record's own 'files' array.
                if (CouchbaseContext.Instance.ProjectItem.UseAttachmentDoc)
                {
                    Helpers.SaveQuestionImages(CouchbaseContext.Instance, Constants.AttachmentDocPrefix + CouchbaseContext.Instance.ProjectItem.Qqi_Id, Qqii_Id, SelectedImage);
                }
                else
                {
                    var mutableImagesArray = new MutableArrayObject();
                    // For Signature the existing 'files' array is not read. The array written back
                    // holds only what this call adds, so an insert replaces any earlier signature.
                    if (AnswerControl == "Signature")
                    {
                        mutableImagesArray = new MutableArrayObject();
                    }
                    else
                    {
                        mutableImagesArray = mutableItem.GetArray("files");
                        if (mutableImagesArray == null)
                        {
                            mutableImagesArray = new MutableArrayObject();
                        }
                    }
                    switch (SelectedImage.Mode)
                    {
                        // Each inserted file gets a fresh GUID as 'filePathId', and its bytes are
                        // stored as a Couchbase blob.
                        case "insert":
                            var image = new MutableDictionaryObject();
                            image.SetString("id", SelectedImage.Id);
                            image.SetString("updatedId", SelectedImage.UpdatedId);
                            image.SetString("fileExtension", SelectedImage.FileExtension);
                            image.SetString("filename", SelectedImage.Filename);
                            image.SetString("tag", SelectedImage.Tag);
                            image.SetBoolean("isTakenPhoto", SelectedImage.IsTakenPhoto);
                            image.SetDouble("geoLocX", SelectedImage.GeoLocX);
                            image.SetDouble("geoLocY", SelectedImage.GeoLocY);
                            image.SetDate("timestamp", SelectedImage.Timestamp);
                            image.SetString("filePathId", Guid.NewGuid().ToString());
                            image.SetLong("sourceCloneQqi", SelectedImage.SourceCloneQqi);
                            image.SetString("preloadImagePath", SelectedImage.PreloadImagePath);
                            var imageBlob = new Blob("mine", SelectedImage.Content);
                            image.SetBlob("content", imageBlob);
                            mutableImagesArray.AddDictionary(image);
                            break;
                        // Removes or flags the first entry whose 'id' matches. Non-signature files
                        // are kept with 'deleted' set to true, matching the Deleted flag kept on
                        // the MediaInfo.
                        case "delete":
                            for (int i = 0; i < mutableImagesArray.Count; i++)
                            {
                                if (mutableImagesArray.GetDictionary(i)["id"].String == SelectedImage.Id)
                                {
                                    var mutableImage = mutableImagesArray.GetDictionary(i);
                                    if (AnswerControl == "Signature")
                                    {
                                        mutableImagesArray.RemoveAt(0);
                                    }
                                    else
                                    {
                                        mutableImage.SetBoolean("deleted", true);
                                        mutableImagesArray.SetDictionary(i, mutableImage);
                                    }
                                    break;
                                }
                            }
                            break;
                        case "update":
                            // PDF kinds keep only entry 0 before matching. Example: three entries
                            // become one, so an update can only hit the first file.
                            if (AnswerControl == "CanvasToPdf" || AnswerControl == "Pdf")
                            {
                                if (mutableImagesArray.Count > 1)
                                {
                                    for (int i = mutableImagesArray.Count - 1; i > 0; i--)
                                    {
                                        mutableImagesArray.RemoveAt(i);
                                    }
                                }
                            }
                            for (int i = 0; i < mutableImagesArray.Count; i++)
                            {
                                if (mutableImagesArray.GetDictionary(i)["id"].String == SelectedImage.Id)
                                {
                                    var mutableImage = mutableImagesArray.GetDictionary(i);
                                    // A tag-only update keeps the stored blob and rewrites just
                                    // the metadata fields.
                                    if (!SelectedImage.TagUpdateOnly)
                                    {
                                        imageBlob = new Blob("mine", SelectedImage.Content);
                                        mutableImage.SetBlob("content", imageBlob);
                                    }
                                    mutableImage.SetString("updatedId", SelectedImage.UpdatedId);
                                    mutableImage.SetString("tag", SelectedImage.Tag);
                                    mutableImage.SetBoolean("deleted", SelectedImage.Deleted);
                                    mutableImagesArray.SetDictionary(i, mutableImage);
                                    break;
                                }
                            }
                            break;
                    }
                    mutableItem.SetArray("files", mutableImagesArray);
                }
                // Cleared so the same change is not applied again on the next write.
                SelectedImage = null;
            }

            return mutableItem;
        }
        private void InitializePredefinedComment()
        {
            PredefinedComments = new List<string>();
            // A missing list leaves PredefinedComments empty rather than null.
            var comments = Source["predefinedCommentList"].Array;
            if (comments == null)
            {
                return;
            }
            for (int i = 0; i < comments.Count; i++)
            {
                PredefinedComments.Add(comments[i].String);
            }
        }
        private void InitializePredefinedFailedReasons()
        {
            PredefinedFailedReasons = new List<string>();
            // Same handling as the comments list: a missing list leaves an empty list.
            var failedReasons = Source["failedReasonList"].Array;
            if (failedReasons == null)
            {
                return;
            }
            for (int i = 0; i < failedReasons.Count; i++)
            {
                PredefinedFailedReasons.Add(failedReasons[i].String);
            }
        }
        /// <summary>
        /// Both branches keep only the text before the first '|', so "Good|10" and "Good" both give
        /// "Good".
        /// </summary>
        private void InitializeGridLabel()
        {
            _choices = new List<string>();
            var list = Source["answerControlDisplayList"].Array;
            for (int i = 0; i < list.Count; i++)
            {
                var tmpChoice = list[i].String.Split('|');
                if (tmpChoice.Length > 1)
                {
                    _choices.Add(tmpChoice[0]);
                }
                else
                {
                    _choices.Add(tmpChoice[0]);
                }
            }
        }
        /// <summary>
        /// The stored answer must parse as an int. With "label|id" entries it is matched against
        /// the ids. Example: answer "20" with ["Good|10","Bad|20"] gives selection 1 and text
        /// "Bad". With plain entries the answer is the row index itself. An unmatched id leaves the
        /// parsed number as the selection.
        /// </summary>
        private void InitializeGridRadio()
        {
            _choices = new List<string>();
            _radioButtonSelection = int.Parse(Source["answer"].Value.ToString());
            var list = Source["answerControlDisplayList"].Array;
            for (int i = 0; i < list.Count; i++)
            {
                var tmpChoice = list[i].String.Split('|');
                if (tmpChoice.Length > 1)
                {
                    _choices.Add(tmpChoice[0]);
                    if (tmpChoice[1] == Source["answer"].Value.ToString())
                    {
                        _radioButtonSelection = i;
                        _textValue = tmpChoice[0];
                    }
                }
                else
                {
                    _choices.Add(tmpChoice[0]);
                    if (_radioButtonSelection == i)
                    {
                        _textValue = tmpChoice[0];
                    }
                }
            }
        }
        /// <summary>
        /// Same resolution as InitializeGridRadio. InitializeValue loads confirm-default mode
        /// before dispatching here, so a negative selection can be lifted to 0 when that mode is
        /// on.
        /// </summary>
        private void InitializeRadio()
        {
            _radioButtonSelection = int.Parse(Source["answer"].Value.ToString());
            _choices = new List<string>();
            var list = Source["answerControlDisplayList"].Array;
            for (int i = 0; i < list.Count; i++)
            {
                var tmpChoice = list[i].String.Split('|');
                if (tmpChoice.Length > 1)
                {
                    _choices.Add(tmpChoice[0]);

                    if (tmpChoice[1] == Source["answer"].Value.ToString())
                    {
                        _radioButtonSelection = i;
                        _textValue = tmpChoice[0];
                    }
                }
                else
                {
                    _choices.Add(tmpChoice[0]);
                    if (_radioButtonSelection == i)
                    {
                        _textValue = tmpChoice[0];
                    }
                }
            }
            if (_confirmDefAnswer == true && _radioButtonSelection < 0)
            {
                _radioButtonSelection = 0;
            }
        }
        /// <summary>
        /// Re-seeds a Dropdown from a row index, not an id; SetAnswerAutomatically passes an index
        /// it has already resolved. It sets the label or the "Please select an item." placeholder
        /// and raises notifications, but does not recolour or fire UpdateData. Other kinds return
        /// immediately.
        /// </summary>
        public void InitializeDropdown(string answer)
        {
            if (AnswerControl != "Dropdown")
            {
                return;
            }
            _radioButtonSelection = int.Parse(answer);
            _choices = new List<string>();
            var list = Source["answerControlDisplayList"].Array;
            foreach (var item in list)
            {
                _choices.Add(item.ToString());
            }
            if (_radioButtonSelection == -1)
            {
                _editorText = "Please select an item.";
            }
            else
            {
                _editorText = RemoveIdFromChoice(_choices[_radioButtonSelection]);
            }
            _editorTextReadOnly = _editorText;
            RaisePropertyChanged(nameof(EditorTextReadOnly));
            RaisePropertyChanged(nameof(RadioButtonSelection));
        }
        /// <summary>
        /// Like InitializeDropdown, but row 0 stands for the "other" option and shows the saved
        /// other text instead of a list label.
        /// </summary>
        public void InitializeDropdownWithOther(string answer)
        {
            if (AnswerControl != "DropdownWithOther")
            {
                return;
            }
            _choices = new List<string>();
            var list = Source["answerControlDisplayList"].Array;
            foreach (var item in list)
            {
                _choices.Add(item.ToString());
            }
            _radioButtonSelection = int.Parse(answer);
            _otherOptionText = Source.Contains("otherOptionText") ? Source["otherOptionText"].String : "";
            if (_radioButtonSelection == -1)
            {
                _editorText = "Please select an item.";
            }
            else
            {
                if (_radioButtonSelection == 0)
                {
                    _editorText = _otherOptionText;
                }
                else
                {
                    _editorText = RemoveIdFromChoice(_choices[_radioButtonSelection]);
                }
            }
            _editorTextReadOnly = _editorText;
            RaisePropertyChanged(nameof(EditorTextReadOnly));
            RaisePropertyChanged(nameof(RadioButtonSelection));
        }

        /// <summary>
        /// The stored answer has the form "ids*other". Example: "2|5*Extra" gives TextValue "2|5"
        /// and other text "Extra". Each id is matched against the "label|id" display entries, and
        /// the matching labels are joined with "; ". Entry 0 contributes the other text. Every
        /// display entry must contain '|'.
        /// </summary>
        public void InitializeMultiSelect()
        {
            if (AnswerControl != "Multi-Select")
            {
                return;
            }
            string value;
            var answerParts = Source["answer"].String.Split('*');
            value = answerParts[0];

            _otherOptionText = "";
            if (answerParts.Length > 1)
            {
                _otherOptionText = answerParts[1];
            }
            _textValue = value;

            _choices = new List<string>();
            var list = Source["answerControlDisplayList"].Array;
            foreach (var item in list)
            {
                _choices.Add(item.ToString());
            }

            var labelParts = value.Split("|");
            if ((labelParts.Length <= 1) && labelParts[0] == "")
            {
                _editorTextReadOnly = "Please select one or more items.";
            }
            else
            {
                foreach (var lp in labelParts)
                {
                    for (int i = 0; i < _choices.Count; i++)
                    {
                        var cp = _choices[i].Split('|');
                        if (lp == cp[1])
                        {
                            if (_editorTextReadOnly.Length > 0)
                            {
                                _editorTextReadOnly += "; ";
                            }
                            if (i == 0)
                            {
                                _editorTextReadOnly += _otherOptionText;
                                break;
                            }
                            else
                            {
                                _editorTextReadOnly += cp[0];
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Keeps the label part of a "label|id" entry. Example: "Bad|20" gives "Bad"; null or empty
        /// input gives an empty string.
        /// </summary>
        private string RemoveIdFromChoice(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }

            var arrChoice = str.Split('|');
            return arrChoice[0];
        }
        /// <summary>
        /// Seeds backing fields straight from the record, so no setters, notifications or
        /// UpdateData run. The confirm-default state is loaded before the per-kind switch because
        /// InitializeRadio reads it.
        /// </summary>
        private void InitializeValue()
        {
            Question = Helpers.ConvertToSymbolCharacters(Source["question"].ToString());
            _valueSetValueWarning = Source.Contains("valueSetValueWarning") ? Source["valueSetValueWarning"].Boolean : false;
            _incomplete = Source.Contains("incomplete") && Source["incomplete"].Boolean;
            _notApplicable = Source.Contains("na") && Source["na"].Boolean;
            _naSetBySys = Source.Contains("naSetBySys") && Source["naSetBySys"].Boolean;
            _inspectionFailed = Source.Contains("inspectionFailed") && Source["inspectionFailed"].Boolean;
            _failedInspectionByAnswer = Source.Contains("failedInspectionByAnswer") && Source["failedInspectionByAnswer"].Boolean;
            _passToFutureInspection = Source.Contains("passToFutureInspection") && Source["passToFutureInspection"].Boolean;

            _failedReasons = Source.Contains("failedReasons") ? Source["failedReasons"].String : "";
            // Red icon when failure reasons were recorded, orange when predefined reasons are
            // available to pick from, and no icon otherwise.
            if (!string.IsNullOrEmpty(_failedReasons.Trim()))
            {
                _failedImageFile = "failedred.png";
            }
            else if (Source.GetArray("failedReasonList")?.Count > 0)
            {
                _failedImageFile = "failedorange.png";
            }
            else
            {
                _failedImageFile = "";
            }

            InitializePredefinedComment();
            InitializePredefinedFailedReasons();
            // Runs after _failedReasons is loaded, so the count label reflects the stored reasons.
            UpdateFailedReasonCount();

            _commentText = Helpers.ConvertToSymbolCharacters(Source["commentText"].String);
            if (string.IsNullOrEmpty(_commentText.Trim()))
            {
                _noteImageFile = "notedefault.png";
            }
            else
            {
                _noteImageFile = "notegreen.png";
            }
            _confirmDefAnswer = Source.Contains("confirmDefAnswer") ? Source["confirmDefAnswer"].Boolean : false;
            _confirmAnswerSelIndex = Source.Contains("confirmAnswerSelIndex") ? Source["confirmAnswerSelIndex"].Int : 0;
            // A negative stored index is clamped to 0, the unanswered choice.
            if (_confirmAnswerSelIndex < 0)
            {
                _confirmAnswerSelIndex = 0;
            }
            _confirmChoices = new List<string> { "Unanswered", "Confirm Yes", "Confirm No" };
            // Recomputed here because the constructor's IsExpanded setter ran before the confirm
            // fields were loaded.
            _showAnswerSection = _isExpanded && (!_confirmDefAnswer || _confirmAnswerSelIndex == 2);

            switch (AnswerControl)
            {
                case "Label":
                case "Text":
                case "Hyperlink":
                    _textValue = Source["answer"].String;
                    break;
                case "GridLabel":
                    InitializeGridLabel();
                    break;
                case "GridRadio":
                    InitializeGridRadio();
                    break;
                case "Radio":
                    InitializeRadio();
                    break;
                case "Dropdown":
                    // Inline version of the id resolution: with "label|id" entries the stored id
                    // is mapped to its row and label. Example: answer "20" with
                    // ["Good|10","Bad|20"] gives row 1, "Bad". If the first entry has no '|', the
                    // parsed number is used directly as the row.
                    _radioButtonSelection = int.Parse(Source["answer"].Value.ToString());
                    _choices = new List<string>();
                    var list = Source["answerControlDisplayList"].Array;
                    foreach (var item in list)
                    {
                        _choices.Add(item.ToString());
                    }

                    if (_radioButtonSelection == -1)
                    {
                        _editorText = "Please select an item.";
                    }
                    else
                    {
                        for (int i = 0; i < _choices.Count; i++)
                        {
                            var arri = _choices[i].Split('|');
                            if (arri.Length > 1)
                            {
                                if (arri[1] == Source["answer"].Value.ToString())
                                {
                                    _radioButtonSelection = i;
                                    _editorText = arri[0];
                                    break;
                                }
                            }
                            else
                            {
                                _editorText = _choices[_radioButtonSelection];
                                break;
                            }
                        }
                    }
                    _editorTextReadOnly = _editorText;
                    break;
                case "DropdownWithOther":
                    _choices = new List<string>();
                    var listWithOther = Source["answerControlDisplayList"].Array;
                    foreach (var item in listWithOther)
                    {
                        _choices.Add(item.ToString());
                    }
                    // Resolved like Dropdown. Row 0 is the "other" option, so its label is
                    // replaced by the saved 'otherOptionText', which is empty when the key is
                    // absent.
                    _radioButtonSelection = int.Parse(Source["answer"].Value.ToString());
                    _otherOptionText = Source.Contains("otherOptionText") ? Source["otherOptionText"].String : "";
                    if (_radioButtonSelection == -1)
                    {
                        _editorText = "Please select an item.";
                    }
                    else
                    {
                        for (int i = 0; i < _choices.Count; i++)
                        {
                            var arri = _choices[i].Split('|');
                            if (arri.Length > 1)
                            {
                                if (arri[1] == Source["answer"].Value.ToString())
                                {
                                    _radioButtonSelection = i;
                                    if (i == 0)
                                    {
                                        _editorText = _otherOptionText;
                                        break;
                                    }
                                    else
                                    {
                                        _editorText = arri[0];
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                if (_radioButtonSelection == 0)
                                {
                                    _editorText = _otherOptionText;
                                    break;
                                }
                                else
                                {
                                    _editorText = _choices[_radioButtonSelection];
                                }
                                break;
                            }
                        }
                    }
                    _editorTextReadOnly = _editorText;
                    break;
                case "Multi-Select":
                    InitializeMultiSelect();
                    break;
                case "Textbox":
                    _textValue = Helpers.ConvertToSymbolCharacters(Source["answer"].String);
                    break;
                case "Float":
                    // An empty stored answer means no value, and null is kept so the answered
                    // checks report false.
                    _floatValue = Source["answer"].String == "" ? null : (float?)Source["answer"].Float;
                    _floatValueReadOnly = _floatValue;
                    break;
                case "Checkbox":
                    _checkValue = Source["answer"].Boolean;
                    break;
                case "Number":
                    // Same empty-string rule as Float, applied to integers.
                    _integerValue = Source["answer"].String == "" ? null : (int?)Source["answer"].Int;
                    _integerValueReadOnly = _integerValue;
                    break;
                case "Grid":
                    _integerValue = Source["answer"].Int;
                    break;
                case "Formula":
                    _floatValue = Source["answer"].Float;
                    break;
                case "DynamicExpr-Bool":
                case "DynamicExpr-Text":
                case "DynamicExpr-Lookup":
                    _textValue = Source["answer"].String;
                    break;
                case "UserDefined":
                    _questionText = Source["question"].String;
                    _textValue = Source["answer"].String;
                    break;
                case "Editor":
                    _editorText = Helpers.ConvertToSymbolCharacters(Source["answer"].String);
                    break;
                case "Range-Text":
                    var rangeAnswer = Helpers.ConvertToSymbolCharacters(Source["answer"].String);
                    if (!string.IsNullOrEmpty(rangeAnswer))
                    {
                        // Stored as "from|to". A non-empty answer needs the '|', or reading
                        // range[1] fails.
                        var range = rangeAnswer.Split('|');
                        _rangeTextFrom = range[0];
                        _rangeTextTo = range[1];
                    }
                    break;
                case "Timestamp":
                    var answers = Source["answer"].Array;
                    if (answers != null && answers.Count > 0)
                    {
                        // Shows the newest history entry, which UpdateTimestamp keeps at position
                        // 0.
                        _editorText = answers.GetString(0);
                    }
                    else
                    {
                        _editorText = "";
                    }
                    break;
                case "Signature":
                    // Relies on InitializeImages having already filled Images.
                    if (Images.Count > 0 && !Images[0].Deleted)
                    {
                        BinaryValue = Images[0].Content;
                    }
                    break;
                case "Pdf":
                    // A missing value is treated as 0.
                    _minPdfPages = Source["minPdfPages"] == null ? 0 : Source["minPdfPages"].Int;
                    break;
            }
        }
        /// <summary>
        /// Images come from a shared attachment document when the project uses one, or otherwise
        /// from the record's own 'files' array. The icon and count labels are then derived from
        /// what was loaded.
        /// </summary>
        private void InitializeImages()
        {
            if (CouchbaseContext.Instance.ProjectItem.UseAttachmentDoc)
            {
                Images = Helpers.GetQuestionImages(CouchbaseContext.Instance, Constants.AttachmentDocPrefix + CouchbaseContext.Instance.ProjectItem.Qqi_Id, Qqii_Id, this);
            }
            else
            {
                var images = Source["files"].Array;
                if (images != null)
                {
                    for (int i = 0; i < images.Count; i++)
                    {
                        var image = images.GetDictionary(i);
                        // Loaded entries start in "update" mode, so a later change to one of them
                        // takes the update path in UpdateMutableItem. DisableIncomingEvent is set
                        // on each entry and Parent points back to this cell.
                        MediaInfo mediaInfo = new MediaInfo()
                        {
                            Id = image["id"].String,
                            FileExtension = image["fileExtension"].String,
                            Content = image.Contains("content") ? image["content"].Blob.Content : null,
                            Parent = this,
                            DisableIncomingEvent = true,
                            Filename = image["filename"].String,
                            Tag = image["tag"].String,
                            Mode = "update",
                            IsTakenPhoto = image["isTakenPhoto"].Boolean,
                            GeoLocX = image["geoLocX"].Double,
                            GeoLocY = image["geoLocY"].Double,
                            Timestamp = image["timestamp"].Date.DateTime,
                            FilePathId = image["filePathId"].String,
                            Deleted = image.Contains("deleted") ? image["deleted"].Boolean : false,
                            UpdatedId = "",
                            SourceCloneQqi = 0,
                            PreloadImagePath = ""
                        };
                        Images.Add(mediaInfo);
                    }
                }
            }

            // PDF kinds count every entry, including deleted ones, while other kinds count only
            // active images.
            if (AnswerControl == "Pdf" || AnswerControl == "CanvasToPdf")
            {
                CanvasImageFile = Images == null || Images.Count == 0 ? "canvasblack.png" : "canvasgreen.png";
            }
            else
            {
                CanvasImageFile = Images == null || Helpers.GetActiveImageCount(Images) == 0 ? "canvasblack.png" : "canvasgreen.png";
            }
            // Green when any active image exists. Otherwise red if the question requires an
            // attachment, else the default icon.
            CameraImageFile = Images == null || Helpers.GetActiveImageCount(Images) == 0 ? RequireAttachment ? "camerared.png" : "cameradefault.png" : "cameragreen.png";
            ImageCount = Helpers.GetActiveImageCount(Images).ToString() + " Images";
        }
        /// <summary>
        /// The single gate for QuestionCellDataChanged: nothing is raised while
        /// DisableIncomingEvent is true.
        /// </summary>
        public void UpdateData()
        {
            if (DisableIncomingEvent)
            {
                return;
            }
            QuestionCellDataChanged?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Maps an answer option id to its row index. Example: "20" with ["Good|10","Bad|20"]
        /// returns 1. Negative values, plain lists and unmatched ids return the parsed number.
        /// int.Parse runs outside the try, so a non-numeric value throws. Errors during the lookup
        /// are swallowed and the parsed number is returned.
        /// </summary>
        private int GetIndexByAnswerOptionId(string value)
        {
            var intValue = int.Parse(value);
            if (intValue >= 0)
            {
                try
                {
                    var list = Source["answerControlDisplayList"].Array;
                    var tmpChoice = list[0].String.Split('|');
                    if (tmpChoice.Length > 1)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            tmpChoice = list[i].String.Split('|');
                            if (tmpChoice[1] == value)
                            {
                                intValue = i;
                                break;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            return intValue;
        }
        /// <summary>
        /// Applies a value pushed in from outside the cell; null or empty values are ignored. Radio
        /// relies on the RadioButtonSelection setter to fire UpdateData, and dropdowns then rebuild
        /// their label. Number, Float, Formula and text kinds call UpdateData explicitly because
        /// their setters do not. Any other kind is left unchanged.
        /// </summary>
        public void SetAnswerAutomatically(string value, bool updateUiOnly = true)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            switch (this.AnswerControl)
            {
                case "Radio":
                    this.RadioButtonSelection = GetIndexByAnswerOptionId(value);
                    RaisePropertyChanged(nameof(RadioButtonSelection));
                    break;
                case "Dropdown":
                    this.RadioButtonSelection = GetIndexByAnswerOptionId(value);
                    this.InitializeDropdown(this.RadioButtonSelection.ToString());
                    break;
                case "DropdownWithOther":
                    this.RadioButtonSelection = GetIndexByAnswerOptionId(value);
                    this.InitializeDropdownWithOther(this.RadioButtonSelection.ToString());
                    break;
                case "Number":
                    this.IntegerValue = int.Parse(value);
                    UpdateData();
                    break;
                case "Float":
                case "Formula":
                    this.FloatValue = float.Parse(value);
                    UpdateData();
                    break;
                case "DynamicExpr-Text":
                case "DynamicExpr-Lookup":
                case "Textbox":
                    this.TextValue = value;
                    UpdateData();
                    break;
                default:

                    break;
            }
        }
        /// <summary>
        /// Releases only the event subscribers. Images and Source are left untouched.
        /// </summary>
        public void Dispose()
        {
            QuestionCellDataChanged = null;
        }
    }
}
