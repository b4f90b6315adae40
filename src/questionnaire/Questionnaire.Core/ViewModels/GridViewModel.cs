/*
 * Drives a grid of question cells. Init subscribes to the model's question-list event and asks the
 * model to fetch the cells for QuestionQuery. The list handler works out the grid's row and column
 * counts and wires each cell so that its data-change event saves it through Model.Save. Three more
 * model events push computed values into the matching cell, found by Qqii_Id. The Show... methods
 * build child view models for picking a dropdown answer or entering supplementary image and
 * comment data, and request navigation to them.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Models;
using Questionnaire.Core.Util;
using System.Linq;

namespace Questionnaire.Core.ViewModels
{
    public class GridViewModel : BaseViewModel<QuestionModel<QuestionCellModel>, CouchbaseContext>, IDisposable
    {
        /// <summary>
        /// Grid dimensions kept as doubles and written only by Model_QuestionList, with columns
        /// derived from rows and the cell count.
        /// </summary>
        private double _numberOfRows;
        private double _numberOfColumns;
        private List<QuestionCellModel> _questionList;
        private QuestionCellModel _question;
        /// <summary>
        /// Passed to the fetch in Init; its Qqi_Id also scopes the comment and failed-reason
        /// lookups built by ShowImage and ShowComment.
        /// </summary>
        public BaseQuery<QuestionCellModel> QuestionQuery { get; set; }

        /// <summary>
        /// Each Show... method sets this to true before navigating; nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool NavigateToChild { get; set; }


        public string ProjectName
        {
            get
            {
                return Model.UserSession.ProjectItem.ProjectName;
            }
        }

        public double NumberOfRows
        {
            get
            {
                return _numberOfRows;
            }
            set
            {
                SetProperty(ref _numberOfRows, value);
                RaisePropertyChanged("NumberOfRows");
            }
        }
        public double NumberOfColumns
        {
            get
            {
                return _numberOfColumns;
            }
            set
            {
                SetProperty(ref _numberOfColumns, value);
                RaisePropertyChanged("NumberOfColumns");
            }
        }

        public List<QuestionCellModel> QuestionList
        {
            get
            {
                return _questionList;
            }
            set
            {
                SetProperty(ref _questionList, value);
                RaisePropertyChanged("QuestionList");
            }
        }

        public QuestionCellModel Question
        {
            get
            {
                return _question;
            }
            set
            {
                SetProperty(ref _question, value);
            }
        }
        /// <summary>
        /// Only stores the query and the question; no data is requested until Init runs.
        /// </summary>
        public GridViewModel(CouchbaseContext session, BaseQuery<QuestionCellModel> query, QuestionCellModel question) : base(session)
        {
            QuestionQuery = query;
            Question = question;
        }

        public void Init()
        {
            // Subscribed before the fetch so the handler is already attached when the model raises
            // the loaded list.
            Model.QuestionList += Model_QuestionList;
            Model.FetchQuestionsByQs_Id(QuestionQuery);
            // Formula results are applied on the main thread. A cell not found by Qqii_Id is
            // ignored; otherwise FloatValue is set while DisableIncomingEvent is true, and
            // UpdateData runs after the flag is cleared.
            Model.SetFormulaQuestion += (object sender, FormulaQuestionEventArgs args) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var found = QuestionList.FirstOrDefault(x => x.Qqii_Id == args.Qqii_Id);
                    if (found != null)
                    {
                        found.DisableIncomingEvent = true;
                        found.FloatValue = args.Value;
                        found.DisableIncomingEvent = false;
                        found.UpdateData();
                    }
                });
            };

            // Unlike the other two handlers, this one is not moved to the main thread and calls no
            // UpdateData. The same value goes to both the plain and the with-other dropdown
            // initializers.
            Model.SetQuestionValue += (object sender, QuestionValueEventArgs args) =>
            {
                var found = QuestionList.FirstOrDefault(x => x.Qqii_Id == args.Qqii_Id);
                if (found != null)
                {
                    found.DisableIncomingEvent = true;
                    found.InitializeDropdown(args.Value);
                    found.InitializeDropdownWithOther(args.Value);
                    found.DisableIncomingEvent = false;
                }
            };

            // Follows the formula handler's pattern, but the value goes to TextValue.
            Model.SetDynamicExpressionQuestion += (object sender, DynamicExpressionQuestionEventArgs args) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var found = QuestionList.FirstOrDefault(x => x.Qqii_Id == args.Qqii_Id);
                    if (found != null)
                    {
                        found.DisableIncomingEvent = true;
                        found.TextValue = args.Value;
                        found.DisableIncomingEvent = false;
                        found.UpdateData();
                    }
                });
            };
        }

        /// <summary>
        /// Counts rows as runs of equal Qsi_Id in the incoming order, so items must arrive grouped
        /// by Qsi_Id. Example: Qsi_Id 5,5,5,7,7,7 gives 2 rows and 6 / 2 = 3 columns. Because qt_Id
        /// starts at 0, a leading item whose Qsi_Id is 0 does not open a row.
        /// </summary>
        void Model_QuestionList(object sender, CollectionEventArgs<QuestionCellModel> e)
        {
            int rows = 0;
            long qt_Id = 0;
            List<QuestionCellModel> items = new List<QuestionCellModel>();
            foreach (QuestionCellModel model in e.Items)
            {
                if (model.Qsi_Id != qt_Id)
                {
                    rows++;
                }
                qt_Id = model.Qsi_Id;
                model.QuestionCellDataChanged += Item_QuestionCellDataChanged;
                items.Add(model);
            }
            NumberOfRows = rows;
            // Uses integer division, so 7 cells over 2 rows gives 3 columns; the zero check avoids
            // dividing by zero on an empty list.
            NumberOfColumns = rows == 0 ? 0 : items.Count / rows;
            // Assigned after the dimensions, so their change notifications are raised before the
            // new list's.
            QuestionList = items;
        }

        /// <summary>
        /// Opens the answer list for the cell's Qq_Id. A DropdownWithOther control also passes true
        /// and the cell's current OtherOptionText; any other control passes false and an empty
        /// string.
        /// </summary>
        public void ShowDropdown(QuestionCellModel item)
        {
            NavigateToChild = true;
            var query = new DropdownQuery<DropdownCellModel>(Model.UserSession, Model.UserSession.ProjectItem.Qqi_Id);
            DropdownViewModel viewModel = null;
            if (item.AnswerControl == "DropdownWithOther")
                viewModel = new DropdownViewModel(Model.UserSession, query, item.Qq_Id, "answerControlDisplayList", true, item.OtherOptionText);
            else
                viewModel = new DropdownViewModel(Model.UserSession, query, item.Qq_Id, "answerControlDisplayList", false, "");

            // On the main thread, the chosen Index becomes RadioButtonSelection. EditorText takes
            // the typed other text when IsOther is set (also copied to OtherOptionText), or the
            // option Text otherwise. UpdateData runs while DisableIncomingEvent is false, and the
            // flag is left true afterwards.
            viewModel.Selected += (object sender, global::Questionnaire.Core.Helper.EventArgs<DropdownCellModel> e1) =>
            {
                var ret = e1.Value;
                Device.BeginInvokeOnMainThread(() =>
                {
                    item.RadioButtonSelection = ret.Index;

                    if (ret.IsOther)
                    {
                        item.EditorText = ret.OtherOptionText;
                        item.OtherOptionText = ret.OtherOptionText;
                        item.DisableIncomingEvent = false;
                        item.UpdateData();
                        item.DisableIncomingEvent = true;
                    }
                    else
                    {
                        item.EditorText = ret.Text;
                        item.DisableIncomingEvent = false;
                        item.UpdateData();
                        item.DisableIncomingEvent = true;
                    }

                    // Copies the final editor text into the read-only copy in both branches.
                    item.EditorTextReadOnly = item.EditorText;
                });
            };
            RequestNavigation(viewModel);
        }

        /// <summary>
        /// Opens the supplement screen with 1 as its fifth argument; ShowComment passes 0 there and
        /// is otherwise identical.
        /// </summary>
        public void ShowImage(QuestionCellModel item)
        {
            NavigateToChild = true;
            // DisableIncomingEvent stays false while the child screen is open, and OnExit sets it
            // back to true.
            item.DisableIncomingEvent = false;
            var query = new LookupCommentQuery<LookupCommentCellModel>(Model.UserSession, QuestionQuery.Qqi_Id);
            var query2 = new FailedReasonListQuery<FailedReasonListCellModel>(Model.UserSession, QuestionQuery.Qqi_Id);
            var viewModel = new QuestionSupplementViewModel(Model.UserSession, query, query2, item, 1, false);
            viewModel.OnExit += (s, e) =>
            {
                item.DisableIncomingEvent = true;
            };

            RequestNavigation(viewModel);
        }

        public void ShowComment(QuestionCellModel item)
        {
            NavigateToChild = true;
            item.DisableIncomingEvent = false;
            var query = new LookupCommentQuery<LookupCommentCellModel>(Model.UserSession, QuestionQuery.Qqi_Id);
            var query2 = new FailedReasonListQuery<FailedReasonListCellModel>(Model.UserSession, QuestionQuery.Qqi_Id);
            var viewModel = new QuestionSupplementViewModel(Model.UserSession, query, query2, item, 0, false);
            viewModel.OnExit += (s, e) =>
            {
                item.DisableIncomingEvent = true;
            };
            RequestNavigation(viewModel);
        }

        /// <summary>
        /// Both update helpers set the value while DisableIncomingEvent is false and leave the flag
        /// true afterwards.
        /// </summary>
        public void UpdateCheckbox(QuestionCellModel question, bool value)
        {
            question.DisableIncomingEvent = false;
            question.CheckValue = value;
            question.DisableIncomingEvent = true;
        }

        public void UpdateRadioSelection(QuestionCellModel question, int value)
        {
            question.DisableIncomingEvent = false;
            question.RadioButtonSelection = value;
            question.DisableIncomingEvent = true;
        }

        /// <summary>
        /// Saves the cell that raised the change; every cell wired in Model_QuestionList is a
        /// QuestionCellModel, as the cast requires.
        /// </summary>
        void Item_QuestionCellDataChanged(object sender, EventArgs e)
        {
            Model.Save((QuestionCellModel)sender);
        }

        /// <summary>
        /// Disposes the model and then forces a full garbage collection.
        /// </summary>
        public void Dispose()
        {
            Model.Dispose();
            GC.Collect();
        }
    }
}
