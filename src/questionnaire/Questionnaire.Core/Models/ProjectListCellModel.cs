/*
 * Holds one inspection's list data, mostly as plain settable properties, with a few bound ones
 * that raise PropertyChanged. SamplingGrpId and TestLotOrder also notify their computed
 * counterparts, ShowSamplingNumber and SamplingLabel, since those have no setters to do it. The
 * cell's colours do not follow the state properties by themselves. SetColor must be called after
 * Status, ActionToConfirm, IsReceivedByMonitor, Complete and CanOpen are set, and it turns them
 * into BackgroundColor and TextColor.
 */
using System;
using System.Collections.Generic;
using Questionnaire.Core.Util;
using Xamarin.Forms;

namespace Questionnaire.Core.Models
{
    // One inspection in the inspection list (ProjectModel fills it from the inspection and monitor documents);
    // the open inspection is CouchbaseContext.ProjectItem.
    public class ProjectListCellModel : NotifyPropertyChanged
    {
        private long _qqi_Id;
        private string _projectName;
        private bool _groupHeaderVisible;
        private string _sectionHeader;
        private long _samplingGrpId;
        private int _testLotOrder;
        /// <summary>
        /// The defaults match what SetColor gives an open inspection that can be opened, so a cell
        /// looks right before SetColor first runs.
        /// </summary>
        private Color _backgroundColor = Color.White;
        private Color _textColor = Color.Black;

        /// <summary>
        /// The auto-properties from here on raise no PropertyChanged, so a view bound to one of
        /// them keeps the value it read when it was bound.
        /// </summary>
        public string ProjectDocId { get; set; }
        public long IKey { get; set; }
        public long SwapQqi_Id { get; set; }
        public long RecipeId { get; set; }
        public long TaskRunnerId { get; set; }
        public long HeaderSectionId { get; set; }
        public string Status { get; set; }
        public string ErrorMessage { get; set; }
        public string ActionToConfirm { get; set; }
        public string DataRepository { get; set; }
        public string GroupBy { get; set; }
        public string Inspector { get; set; }
        public string InspectorCategory { get; set; }
        public string InspectorQueue { get; set; }
        public string InspectorPhone { get; set; }
        public string ManagerEmail { get; set; }
        public string ManagerQueue { get; set; }
        public string ManagerGroup { get; set; }
        public string SuperPhone { get; set; }
        public string SupportEmail { get; set; }
        public string TransferTo { get; set; }
        public string TransferToCellPhone { get; set; }
        public string ViewTitle { get; set; }
        public bool Complete { get; set; }
        public bool CanOpen { get; set; }
        public bool IsReceivedByMonitor { get; set; }
        public bool IsReviewed { get; set; }
        public bool MonitorCompleted { get; set; }
        public bool ManagerReceived { get; set; }
        public bool SendToManager { get; set; }
        public bool Reinspection { get; set; }
        public bool UseAttachmentDoc { get; set; }
        public bool VerifyAllAnswers { get; set; }
        public bool VerifyInspectionReceived { get; set; }
        public bool CallITBeforeSubmit { get; set; }
        public bool NeedToRefreshSections { get; set; }
        public int SubmitCount { get; set; }
        public int MaxTestLots { get; set; }
        public int MarketAreaId { get; set; }
        public int iTypeGroupId { get; set; }
        public decimal DocVersion { get; set; }
        public decimal MinAppVersion { get; set; }
        public DateTime DateScheduled { get; set; }
        public DateTimeOffset InspectionStarted { get; set; }
        public DateTimeOffset LastSubmittedTime { get; set; }
        /// <summary>
        /// The lists start empty rather than null, so callers can add to or count them without a
        /// null check.
        /// </summary>
        public List<long> SamplingGrp { get; set; } = new List<long>();
        public List<long> FailedInspQuestions { get; set; } = new List<long>();
        public List<string> FailedQuestions { get; set; } = new List<string>();
        public List<string> Alerts { get; set; } = new List<string>();

        public long Qqi_Id
        {
            get { return _qqi_Id; }
            set { SetProperty(ref _qqi_Id, value); }
        }

        public string ProjectName
        {
            get { return _projectName; }
            set { SetProperty(ref _projectName, value); }
        }

        // The group header above the first inspection of each group (CouchbaseContext.InspectionsSortBy).
        public bool GroupHeaderVisible
        {
            get { return _groupHeaderVisible; }
            set { SetProperty(ref _groupHeaderVisible, value); }
        }

        public string SectionHeader
        {
            get { return _sectionHeader; }
            set { SetProperty(ref _sectionHeader, value); }
        }

        public long SamplingGrpId
        {
            get { return _samplingGrpId; }
            set
            {
                // SetProperty's result is ignored here, so ShowSamplingNumber is notified on every
                // set, even when the value is unchanged.
                SetProperty(ref _samplingGrpId, value);
                RaisePropertyChanged(nameof(ShowSamplingNumber));
            }
        }

        public int TestLotOrder
        {
            get { return _testLotOrder; }
            set
            {
                SetProperty(ref _testLotOrder, value);
                // As with SamplingGrpId, SamplingLabel is notified on every set, whether or not
                // the order changed.
                RaisePropertyChanged(nameof(SamplingLabel));
            }
        }

        // The cell's sampling mark: shown for inspections of a sampling group, "Test Lot n" for its test lots.
        public bool ShowSamplingNumber
        {
            // Only a positive group id shows the mark; the default 0 and any negative id hide it.
            get { return SamplingGrpId > 0; }
        }

        public string SamplingLabel
        {
            // Any order above zero, such as 2, gives "Test Lot 2"; zero or a negative order gives
            // "Sample".
            get { return TestLotOrder > 0 ? "Test Lot " + TestLotOrder : "Sample"; }
        }

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set { SetProperty(ref _backgroundColor, value); }
        }

        public Color TextColor
        {
            get { return _textColor; }
            set { SetProperty(ref _textColor, value); }
        }

        // Colours the cell by the inspection's state, in the section list's colours (SectionItemInfo): red when the
        // office asks to confirm a transfer/cancel/delete, grey when reviewed, green when the office received it,
        // yellow when submitted and not yet received, white while open. Red text when it cannot be opened.
        public void SetColor()
        {
            // The checks run in priority order. A reviewed inspection that also has an action to
            // confirm stays red, and one that is both received and Complete shows green, not
            // yellow.
            if (!string.IsNullOrEmpty(ActionToConfirm))
            {
                BackgroundColor = Color.FromHex("#ffb7bf");
            }
            else if (Status == Constants.Reviewed)
            {
                // Status must equal Constants.Reviewed exactly, because == compares strings
                // ordinally and case-sensitively.
                BackgroundColor = Color.LightGray;
            }
            else if (IsReceivedByMonitor)
            {
                BackgroundColor = Color.FromHex("#b8e0b4");
            }
            else if (Complete)
            {
                BackgroundColor = Color.LightYellow;
            }
            else
            {
                BackgroundColor = Color.White;
            }

            // Text colour is set apart from the background, so red text can appear on any of the
            // five backgrounds.
            TextColor = CanOpen ? Color.Black : Color.Red;
        }
    }
}
