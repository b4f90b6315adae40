/*
 * Loads questionnaire items through a Couchbase Lite query and writes answers back into the
 * project document, passing each answer on to the questions that depend on it. FetchQuestionsAsync
 * and FetchQuestionsByQs_Id attach a one-shot change listener, turn the query's "questions" arrays
 * into QuestionCellModel items through the BaseQuery subclass, raise events for them, then
 * complete their task and detach. Save and SaveDocument find the answered item by qqii_Id, then
 * walk the same array to set NA flags, set answers by value and recompute formula or
 * dynamic-expression questions fed by the answered qq_Id. Each change is reported through events
 * so a view can mirror it, and section-level NA rules run after the document is saved. _query and
 * _cancelToken hold whichever fetch ran last.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Dynamic.Core;

namespace Questionnaire.Core.Models
{
    public sealed class QuestionModel<TQueryModel> : BaseModel<CouchbaseContext>, IDisposable
    {   
        /// <summary>
        /// Orders cells by ResponsibleParty with culture-sensitive string.Compare, where null sorts
        /// before any string; it is used to group cells when the query asks for "party" sorting.
        /// </summary>
        public class ResponsiblePartyComparer : IComparer<QuestionCellModel>
        {
            public int Compare(QuestionCellModel x, QuestionCellModel y)
            {
                return string.Compare(x.ResponsibleParty, y.ResponsibleParty);
            }
        }

        /// <summary>
        /// _query and _cancelToken let the listener and Dispose detach the last fetch; starting a
        /// second fetch overwrites both.
        /// </summary>
        private IQuery _query;
        /// <summary>
        /// Passed to UpdateMutableItem when the answered cell is written back; only the second
        /// constructor can set it, and the first leaves it false.
        /// </summary>
        private bool IsSubmitVew;
        private ListenerToken _cancelToken;

        /// <summary>
        /// Exposes the base model's _param, which both constructors fill by passing their session
        /// to base(session).
        /// </summary>
        public CouchbaseContext UserSession { get { return _param; } }

        public event EventHandler<QuestionNAEventArgs> SetQuestionNA;

        public event EventHandler<QuestionValueEventArgs> SetQuestionValue;

        /// <summary>
        /// Raised after a save with the target ids of value rules that did not match; they are
        /// collected only when the cell's ValueSetValueWarning flag was already set.
        /// </summary>
        public event EventHandler<Core.Helper.EventArgs<List<long>>> ValueSetValueWarning;

        public event EventHandler<FormulaQuestionEventArgs> SetFormulaQuestion;

        public event EventHandler<DynamicExpressionQuestionEventArgs> SetDynamicExpressionQuestion;

        public event EventHandler<QuestionCellModel> NewItemAdded;

        public event EventHandler<CollectionEventArgs<QuestionCellModel>> QuestionList;

        public event EventHandler<Core.Helper.EventArgs<string>> Error;

        /// <summary>
        /// Raised by ProcessSectionNAByValues with the section ids of the rule whose value equals
        /// the current answer.
        /// </summary>
        public event EventHandler<Core.Helper.EventArgs<List<long>>> SectionToNA_Added;

        /// <summary>
        /// Raised by ProcessSectionNAByValues with the section ids of each rule whose value differs
        /// from the current answer, always before any addition.
        /// </summary>
        public event EventHandler<Core.Helper.EventArgs<List<long>>> SectionToNA_Removed;

        public QuestionModel(CouchbaseContext session) : base(session)
        {
            IsSubmitVew = false;
        }

        public QuestionModel(CouchbaseContext session, bool isSubmitView = false) : base(session)
        {
            IsSubmitVew = isSubmitView;
        }

        /// <summary>
        /// Drops the NA, formula, dynamic-expression, new-item and list handlers; the value,
        /// warning, error and section handlers stay attached.
        /// </summary>
        public void ClearEvents()
        {
            SetQuestionNA = null;
            SetFormulaQuestion = null;
            SetDynamicExpressionQuestion = null;
            NewItemAdded = null;
            QuestionList = null;
        }

        /// <summary>
        /// The returned task completes after the first change notification only: the listener
        /// handles that batch, completes the task and removes itself, so later database changes do
        /// not deliver items again. Conversion errors on single items are collected and reported
        /// together in one Error event, and the other items in the batch are still delivered.
        /// </summary>
        public Task FetchQuestionsAsync(BaseQuery<TQueryModel> query)
        {
            var tcs = new TaskCompletionSource<bool>();
            _query = query.GetQuery();
            var task = tcs.Task;

            // Adding a change listener starts the query, and the callback receives its current
            // results asynchronously.
            _cancelToken = _query.AddChangeListener((sender, args) =>
            {
                StringBuilder exceptions = new StringBuilder();
                try
                {
                    foreach (var res in args.Results)
                    {
                        // Each result row carries its items in a "questions" array of
                        // dictionaries.
                        var itemArray = res.GetArray("questions");

                        // With "party" sorting the whole row's cells are buffered so they can be
                        // sorted and given headers before any NewItemAdded fires; any other
                        // SortedBy value sends cells one at a time.
                        if (query.SortedBy == "party")
                        {
                            var qItems = new List<QuestionCellModel>();
                            foreach (DictionaryObject item in itemArray)
                            {
                                try
                                {
                                    var qItem = query.QuestionItem(item);
                                    if (qItem != null)
                                        qItems.Add(qItem);
                                }
                                catch(Exception e)
                                {
                                    // The message names the failing item's question text and
                                    // section, so one report can cover several bad items.
                                    exceptions.AppendLine($"{item["question"].String} from {item["sectionName"]} section has error: {e.Message}");
                                    exceptions.AppendLine("");
                                }
                            }

                            // sort by Responsible Party
                            var comparer = new ResponsiblePartyComparer();
                            // List.Sort is not stable, so cells that share a responsible party may
                            // not keep their query order.
                            qItems.Sort(comparer);
                            // Only the first cell of each run of equal parties gets a header; for
                            // example, parties A, A, B give headers on the first and third cells.
                            // Because currentRP starts empty, a first cell whose party is an empty
                            // string gets no header.
                            string currentRP = string.Empty;
                            foreach (var qItem in qItems)
                            {
                                if (currentRP != qItem.ResponsibleParty)
                                {
                                    qItem.SectionHeader = qItem.ResponsibleParty;
                                    qItem.DisplaySectionHeader = true;
                                }
                                else
                                {
                                    qItem.SectionHeader = "";
                                    qItem.DisplaySectionHeader = false;
                                }

                                currentRP = qItem.ResponsibleParty;
                                // The section name is appended because cells from different
                                // sections are mixed under one party heading.
                                qItem.Question = qItem.Question + " (" + qItem.SectionName + ")";

                                NewItemAdded?.Invoke(this, qItem);
                            }

                            // Skips the unsorted path below for this row.
                            continue;
                        }

                        foreach (DictionaryObject item in itemArray)
                        {
                            try
                            {
                                var qItem = query.QuestionItem(item);
                                if (qItem != null)
                                    NewItemAdded?.Invoke(this, qItem);
                            }
                            catch (Exception e)
                            {
                                exceptions.AppendLine($"{item["question"].String} from {item["sectionName"]} section has error: {e.Message}");
                                exceptions.AppendLine("");
                            }
                        }
                    }

                    // Errors are reported once per batch, after every row has been processed.
                    if (exceptions.Length > 0)
                        Error?.Invoke(this, exceptions.ToString());
                }
                catch (Exception ex)
                {
                    // Failures outside the per-item catch land here and report only their message;
                    // one example is a row with no "questions" array, which makes the foreach
                    // throw.
                    Error?.Invoke(this, ex.Message);
                }
                finally
                {
                    // Interlocked.Exchange clears the captured source, so SetResult runs at most
                    // once even if the listener fires again before it is removed.
                    var t = Interlocked.Exchange(ref tcs, null);
                    t?.SetResult(true);
                    // Detaching in finally keeps the fetch one-shot whatever the outcome.
                    _query.RemoveChangeListener(_cancelToken);
                }
            });

            return task;
        }

        /// <summary>
        /// Uses the same one-shot listener as FetchQuestionsAsync, but collects every row's cells
        /// into one list and raises QuestionList once. A single conversion error stops the whole
        /// batch, and then only Error is raised.
        /// </summary>
        public Task FetchQuestionsByQs_Id(BaseQuery<TQueryModel> query)
        {
            List<QuestionCellModel> qList = new List<QuestionCellModel>();

            var tcs = new TaskCompletionSource<bool>();
            _query = query.GetQuery();
            var task = tcs.Task;

            _cancelToken = _query.AddChangeListener((sender, args) =>
            {
                try
                {
                    foreach (var res in args.Results)
                    {
                        var itemArray = res.GetArray("questions");
                        foreach (DictionaryObject item in itemArray)
                        {
                            var qItem = query.QuestionItem(item);
                            if (qItem != null)
                                qList.Add(qItem);
                        }
                    }

                    QuestionList?.Invoke(this, new CollectionEventArgs<QuestionCellModel>(qList));
                }
                catch (Exception ex)
                {
                    Error?.Invoke(this, ex.Message);
                }
                finally
                {
                    var t1 = Interlocked.Exchange(ref tcs, null);
                    t1?.SetResult(true);
                    _query.RemoveChangeListener(_cancelToken);
                }
            });

            return task;
        }

        /// <summary>
        /// Admin users never write answers; for everyone else the answer goes into the current
        /// project's document.
        /// </summary>
        public void Save(QuestionCellModel cell)
        {
            if (UserSession.UserCtx.IsAdmin)
                return;

            var docId = UserSession.ProjectItem.ProjectDocId; //project Id
            if (docId == null)
                throw new InvalidOperationException("Unable to find current project");
                 
            SaveDocument(docId, UserSession.DocDatabase, cell);
        }

        /// <summary>
        /// Parses the '|'-separated qq_Ids of formula questions that take this cell as a source;
        /// for example, "12|15" gives [12, 15].
        /// </summary>
        private List<long> GetTargetFormulaQuestions(QuestionCellModel cell)
        {
            var listQ = new List<long>();
            if (!string.IsNullOrEmpty(cell.targetFormulaQuestions))
            {
                foreach (string q in cell.targetFormulaQuestions.Split("|"))
                    listQ.Add(int.Parse(q));
            }
            return listQ;
        }

        /// <summary>
        /// Returns the qq_Ids whose NA flag this cell controls, or an empty list when the cell has
        /// no NA trigger value or the target list starts empty. Empty segments are skipped, so
        /// "4||7" gives [4, 7].
        /// </summary>
        private List<long> GetQuestionsNA(QuestionCellModel cell)
        {
            var listQ = new List<long>();

            if (string.IsNullOrEmpty(cell.valueToSetQuestionNA))
                return listQ;

            var targetQs = cell.targetNAQuestions.Split("|");
            if (string.IsNullOrEmpty(targetQs[0]))
                return listQ;

            foreach (string q in targetQs)
            {
                if (!string.IsNullOrEmpty(q))
                {
                    listQ.Add(int.Parse(q));
                }
            }
            return listQ;
        }

        /// <summary>
        /// Rules are '|'-separated "value~id" pairs grouped by value; for example, "A~10|A~11|B~20"
        /// gives A→[10, 11] and B→[20]. With answer A, B's ids are first reported as removed and
        /// then A's ids as added, so a section listed under both values ends up added.
        /// </summary>
        private void ProcessSectionNAByValues(QuestionCellModel cell)
        {
            Dictionary<string, List<long>> sections = new Dictionary<string, List<long>>();

            var targetSections = cell.targetNASectionsByValues.Split("|");
            // Split always returns at least one element, so this exits when the rule string is
            // empty.
            if (targetSections.Length <= 1 && string.IsNullOrEmpty(targetSections[0]))
                return;

            foreach (string q in targetSections)
            {
                if (!string.IsNullOrEmpty(q))
                {
                    var section = q.Split("~");
                    if (sections.ContainsKey(section[0]))
                    {
                        List<long> qqids = sections[section[0]];
                        qqids.Add(long.Parse(section[1]));
                        sections[section[0]] = qqids;
                    }
                    else
                        sections[section[0]] = new List<long> { long.Parse(section[1]) };
                }
            }

            // All removals are raised before any addition, so a removal cannot undo an addition
            // made for the matching value.
            foreach(var sect in sections)
            {
                var v = GetAnswerValue(cell);
                if (sect.Key != v)
                {
                    SectionToNA_Removed?.Invoke(this, sect.Value);
                }
            }

            foreach (var sect in sections)
            {
                var v = GetAnswerValue(cell);
                if (sect.Key == v)
                {
                    SectionToNA_Added?.Invoke(this, sect.Value);
                }
            }

        }

        /// <summary>
        /// Compares the cell's current answer with '|'-separated "value~qq_Id~answer" rules and
        /// maps each matching target qq_Id to the answer it should receive; for example, a Number
        /// answer of 3 with "3~40~Yes|5~41~No" gives {40: "Yes"}. Key 0 holds the '|'-joined qq_Ids
        /// of rules that did not match, recorded only when the cell's ValueSetValueWarning flag is
        /// set. Two matching rules for the same target make Add throw.
        /// </summary>
        private Dictionary<long,string> GetTargetQuestionsByValue(QuestionCellModel cell)
        {
            StringBuilder warning = new StringBuilder();
            Dictionary<long, string> returnList = new Dictionary<long, string>();

            if (string.IsNullOrEmpty(cell.targetQuestionValueByValues))
                return returnList;

            var targetQValues = cell.targetQuestionValueByValues.Split("|");
            if (string.IsNullOrEmpty(targetQValues[0]))
                return returnList;

            foreach (string q in targetQValues)
            {
                if (!string.IsNullOrEmpty(q))
                {
                    bool match = false;
                    var tmpList = q.Split("~");
                    // What is compared depends on the control: option controls use the selected
                    // option id, Number uses the integer text, Float and Formula use the parsed
                    // float, and the text controls use the text. Any other control never matches.
                    switch (cell.AnswerControl)
                    {
                        case "Radio":
                        case "Dropdown":
                        case "DropdownWithOther":
                            if (GetAnswerOptionId(cell) == tmpList[0])      // find qqoi_Id
                                match = true;
                            break;

                        case "Number":
                            if (cell.IntegerValue.ToString() == tmpList[0])
                                match = true;
                            break;

                        case "Float":
                        case "Formula":
                            if (cell.FloatValue == float.Parse(tmpList[0]))
                                match = true;
                            break;

                        case "DynamicExpr-Text":
                            if (cell.TextValue == tmpList[0])
                                match = true;
                            break;

                        case "DynamicExpr-Lookup":
                            if (cell.TextValue == tmpList[0])
                                match = true;
                            break;

                        case "Textbox":
                            if (cell.TextValue == tmpList[0])
                                match = true;
                            break;

                        default:
                            break;
                    
                    }

                    if (match)
                    {
                        returnList.Add(long.Parse(tmpList[1]), tmpList[2]);
                    }
                    else
                    {
                        if (cell.ValueSetValueWarning)
                        {
                            if (warning.Length > 0)
                                warning.Append("|");
                            warning.Append(tmpList[1]);
                        }
                    }
                }
            }

            // SaveDocument reads key 0 back as the warning id list.
            if (warning.Length > 0)
                returnList.Add(0, warning.ToString());

            return returnList;
        }

        /// <summary>
        /// When display entries have the form "text|id", returns the id of the entry at
        /// RadioButtonSelection; for example, entries "Yes|7" and "No|8" with selection 1 give "8".
        /// It returns empty when nothing is selected or the index is past the list. When the first
        /// entry has no '|', the selection index itself is returned as text.
        /// </summary>
        private string GetAnswerOptionId(QuestionCellModel cell)
        {
            // find qqoi_Id
            var displayList = cell.Source["answerControlDisplayList"].Array;
            var elements = displayList[0].String.Split('|');
            if (elements.Length > 1)
            {
                if (cell.RadioButtonSelection >= 0)
                {
                    for (int rbs_ix = 0; rbs_ix < displayList.Count; rbs_ix++)
                    {
                        if (rbs_ix == cell.RadioButtonSelection)
                        {
                            var strRBS = displayList[rbs_ix].String.Split('|');
                            return strRBS[1];
                        }
                    }
                    return string.Empty;
                }
                else
                    return string.Empty;
            }
            else
                return cell.RadioButtonSelection.ToString();
        }

        /// <summary>
        /// Gives the value that section-by-value rule keys are compared with: the option id for
        /// option controls, the text for dynamic expressions, and empty for every other control, so
        /// those controls match only a rule with an empty key.
        /// </summary>
        private string GetAnswerValue(QuestionCellModel cell)
        {
            var returnValue = string.Empty;
            switch (cell.AnswerControl)
            {
                case "Radio":
                case "Dropdown":
                case "DropdownWithOther":    
                    returnValue = GetAnswerOptionId(cell);
                    break;

                case "DynamicExpr":
                case "DynamicExpr-Text":
                case "DynamicExpr-Lookup":
                    returnValue = cell.TextValue;
                    break;

                default:
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// True when the answer equals one of the cell's '|'-separated NA trigger values. For
        /// option controls a trigger is an option id, or an option index when entries carry no id;
        /// for example, trigger "8" with entries "Yes|7" and "No|8" and selection 1 gives true. For
        /// dynamic expressions the whole trigger string must equal the text.
        /// </summary>
        private bool IsNA(QuestionCellModel cell)
        {
            if (string.IsNullOrEmpty(cell.valueToSetQuestionNA))
                return false;

            var na = false;
            switch (cell.AnswerControl)
            {
                case "Radio":
                case "Dropdown":
                case "DropdownWithOther":
                    // find qqoi_Id
                    var displayList = cell.Source["answerControlDisplayList"].Array;
                    var elements = displayList[0].String.Split('|');
                    if (elements.Length > 1)   // contains qqoi_Id
                    {
                        var valueSetNA = cell.valueToSetQuestionNA.Split("|");
                        for (int ix = 0; ix < valueSetNA.Length; ix++)
                        {
                            for (int idx = 0; idx < displayList.Count; idx++)
                            {
                                var qqoi = displayList[idx].String.Split('|');
                                if (valueSetNA[ix] == qqoi[1] && cell.RadioButtonSelection == idx)
                                {
                                    na = true;
                                    break;
                                }
                            }
                        }
                    }
                    else // has NOT qqoi_Id
                    {
                        var valueSetNA = cell.valueToSetQuestionNA.Split("|");
                        for (int ix = 0; ix < valueSetNA.Length; ix++)
                        {
                            // Without option ids the triggers are indexes, so each one must parse
                            // as an integer.
                            int idx = int.Parse(valueSetNA[ix]);
                            if (cell.RadioButtonSelection == idx)
                            {
                                na = true;
                                break;
                            }
                        }
                    }
                    break;
                case "DynamicExpr":
                case "DynamicExpr-Text":
                case "DynamicExpr-Lookup":
                    if (cell.TextValue == cell.valueToSetQuestionNA)
                        na = true;
                    break;

                default:
                    break;
            }

            return na;
        }

        /// <summary>
        /// Flags the first item with the given qqii_Id to run its dependencies on the next load and
        /// saves the document at once; if no item matches, nothing is saved.
        /// </summary>
        public void SetQuestionToCallDependencyOnLoad(string docId, Database database, long qqii_Id)
        {
            var doc = database.GetDocument(docId);
            if (doc == null)
                throw new InvalidOperationException("Unable to find current document!");

            using (var mDoc = doc.ToMutable())
            {

                // A document without "questions" yields an empty array, so nothing can match.
                var listItems = doc.GetArray("questions") ?? new MutableArrayObject();
                var mutableListItems = listItems.ToMutable();
                // Reads come from the original array and writes go to its mutable copy, so indexes
                // stay aligned between the two.
                for (int ix = 0; ix < listItems.Count; ix++)
                {
                    if (listItems[ix]["qqii_Id"].Long == qqii_Id)
                    {
                        var q = listItems.GetDictionary(ix);
                        var mQ = q.ToMutable();
                        mQ.SetBoolean("callDependencyOnLoad", true);
                        mutableListItems.SetDictionary(ix, mQ);

                        mDoc.SetArray("questions", mutableListItems);
                        database.Save(mDoc);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one answer and all of its effects in a single document save: the answered item,
        /// NA flags on target questions, answers set by value, and recomputed formulas. Rule lists
        /// are parsed from the cell before the loop, and section NA events run only after the save.
        /// </summary>
        public void SaveDocument(string docId, Database database, QuestionCellModel cell)
        {
            var doc = database.GetDocument(docId);
            if (doc == null)
                throw new InvalidOperationException("Unable to find current document!");

            using (var mDoc = doc.ToMutable())
            {

                var listItems = doc.GetArray("questions") ?? new MutableArrayObject();
                var mutableListItems = listItems.ToMutable();
                var targetFormulaQuestions = GetTargetFormulaQuestions(cell);
                var questionsNA = GetQuestionsNA(cell);
                var questionsByValues = GetTargetQuestionsByValue(cell);
                // Computed once, so every NA target receives the same state, and the same call
                // both sets and clears NA.
                bool isNA = IsNA(cell);

                for (int ix = 0; ix < listItems.Count; ix++)
                {
                    if (listItems[ix]["qqii_Id"].Long == cell.Qqii_Id)
                    {
                        MutableDictionaryObject mutableItem = null;
                        var item = listItems.GetDictionary(ix);
                        mutableItem = cell.UpdateMutableItem(item, IsSubmitVew);

                        // Reset flags
                        mutableItem.SetBoolean("callDependencyOnLoad", false);
                        // Incomplete is read back from the updated item, so the cell reflects what
                        // UpdateMutableItem stored.
                        cell.Incomplete = mutableItem.GetBoolean("incomplete");
                        // Any matched or warned rule sets the warning flag and stores it, so later
                        // saves of this cell also collect warnings.
                        if (questionsByValues.Count > 0)
                        {
                            cell.ValueSetValueWarning = true;
                            mutableItem.SetBoolean("valueSetValueWarning", cell.ValueSetValueWarning);
                        }
                        mutableListItems.SetDictionary(ix, mutableItem);
                    }

                    // Targets are matched by qq_Id, while the answered item is matched by qqii_Id;
                    // naSetBySys always mirrors na.
                    if (questionsNA.Count > 0 && questionsNA.Contains(listItems[ix]["qq_Id"].Long))
                    {
                        var item = listItems.GetDictionary(ix);
                        var mutableItem = item.ToMutable();
                        mutableItem.SetBoolean("na", isNA);
                        mutableItem.SetBoolean("naSetBySys", isNA);
                        mutableListItems.SetDictionary(ix, mutableItem);
                        SetQuestionNA?.Invoke(this, new QuestionNAEventArgs(listItems[ix]["qqii_Id"].Long, isNA));
                    }

                    if (questionsByValues.Count > 0 && questionsByValues.ContainsKey(listItems[ix]["qq_Id"].Long))
                    {
                        var item = listItems.GetDictionary(ix);
                        // A temporary cell built from the stored item applies the rule's answer,
                        // with DisableIncomingEvent set only around that call. The updated item
                        // then replaces the entry in the mutable copy.
                        var itemCell = new QuestionCellModel(item, "", true, false);
                        itemCell.DisableIncomingEvent = true;
                        itemCell.SetAnswerAutomatically(questionsByValues[item["qq_Id"].Long], false);
                        itemCell.DisableIncomingEvent = false;

                        var mutableItem = itemCell.UpdateMutableItem(item, false);
                        mutableListItems.SetDictionary(ix, mutableItem);
                        SetQuestionValue?.Invoke(this, new QuestionValueEventArgs(item["qqii_Id"].Long, questionsByValues[item["qq_Id"].Long]));

                    }

                    // A formula target stores its sources as '|'-separated qq_Ids with a cached
                    // answer list in the same order; only the slot for this cell's qq_Id is
                    // refreshed, and the other cached answers are reused.
                    if (targetFormulaQuestions.Count > 0 && targetFormulaQuestions.Contains(listItems[ix]["qq_Id"].Long))
                    {
                        var formula = listItems[ix]["formula"].String;
                        var formulaDisplayFormat = listItems[ix]["formulaDisplayFormat"] == null ? "" : listItems[ix]["formulaDisplayFormat"].String;
                        var sources = listItems[ix]["formulaSourceQuestions"] == null ? new string[] { } : listItems[ix]["formulaSourceQuestions"].String.Split("|");
                        var answers = listItems[ix]["formulaSourceQuestionAnswers"] == null ? new string[] { } : listItems[ix]["formulaSourceQuestionAnswers"].String.Split("|");
                        // Padding keeps both lists the same length when sources outnumber cached
                        // answers; the added nulls become "0" in the formula and empty slots in
                        // the stored join.
                        if (answers.Length < sources.Length)
                            Array.Resize(ref answers, sources.Length);

                        for (int iz=0; iz < sources.Length; iz++)
                        {
                            if (long.Parse(sources[iz]) == cell.Qq_Id)
                            {
                                var cType = cell.AnswerControl;
                                switch (cType)
                                {
                                    case "Radio":
                                    case "Dropdown":
                                    case "DropdownWithOther":
                                        // Option controls contribute the selection index, not the
                                        // option id; controls not listed contribute an empty
                                        // answer, which becomes "0" below.
                                        answers[iz] = cell.RadioButtonSelection.ToString();
                                        break;

                                    case "Float":
                                    case "Formula":
                                        answers[iz] = cell.FloatValue.ToString();
                                        break;

                                    case "DynamicExpr-Text":
                                    case "DynamicExpr-Lookup":
                                        answers[iz] = cell.TextValue;
                                        break;

                                    default:
                                        answers[iz] = "";
                                        break;
                                }
                            }
                        }

                        // Each "{qq_Id}" placeholder is replaced by its answer, or by "0" when the
                        // answer is empty; for example, "{12}*2" with source 12 answered 3.5
                        // becomes "3.5*2".
                        for (int iz = 0; iz < sources.Length; iz++)
                        {
                            var answer = string.IsNullOrEmpty(answers[iz]) ? "0" : answers[iz];
                            formula = formula.Replace("{" + sources[iz] + "}", answer);
                        }

                        var item = listItems.GetDictionary(ix);
                        var mutableItem = item.ToMutable();
                        var answer2 = EvaluateFormula(mutableItem, formula, formulaDisplayFormat, listItems[ix]["answerControl"].String, listItems[ix]["tgtField"].String, listItems[ix]["answerControlDisplayList"].Array);
                        // The refreshed cache is stored so that the next change to any source
                        // reuses the other sources' answers.
                        mutableItem.SetString("formulaSourceQuestionAnswers", String.Join("|", answers));
                        mutableListItems.SetDictionary(ix, mutableItem);

                        // The event depends on the target's control; targets with other controls
                        // are recomputed without raising an event.
                        switch (listItems[ix]["answerControl"].String)
                        {
                            case "Formula":
                                SetFormulaQuestion?.Invoke(this, new FormulaQuestionEventArgs(listItems[ix]["qqii_Id"].Long, (float?)answer2));
                                break;
                            case "DynamicExpr-Bool":
                            case "DynamicExpr-Text":
                            case "DynamicExpr-Lookup":
                                SetDynamicExpressionQuestion?.Invoke(this, new DynamicExpressionQuestionEventArgs(listItems[ix]["qqii_Id"].Long, answer2.ToString()));
                                break;
                        }
                        
                    }
                }

                // Key 0 carries the non-matching rule ids gathered by GetTargetQuestionsByValue.
                if (questionsByValues.ContainsKey(0)) // warning 
                {
                    var warning = new List<long>((((string)questionsByValues[0]).Split('|').Select(long.Parse)).ToList());
                    ValueSetValueWarning?.Invoke(this, warning);
                }

                mDoc.SetArray("questions", mutableListItems);
                database.Save(mDoc);
                // Runs after the save, so section handlers act on an answer that is already
                // stored.
                ProcessSectionNAByValues(cell);
            }
        }

        /// <summary>
        /// Computes a derived answer, stores it as the item's "answer" and returns it. Any failure
        /// stores and returns a neutral value: 0 for Formula and empty text for the dynamic kinds.
        /// Unknown controls return empty without changing the item.
        /// </summary>
        private object EvaluateFormula(MutableDictionaryObject item, string formula, string formulaDisplayFormat, string answerControl, string tgtField, ArrayObject lookupList)
        {
            if (answerControl == "Formula")
            {
                try
                {
                    var stf = new Core.Helper.StringToFormula();
                    var ans = stf.Eval(formula);
                    // NaN or infinite results, such as from a division by zero, are stored as 0.
                    if (float.IsNaN(ans) || float.IsInfinity(ans))
                    {
                        ans = 0;
                    }
                    if (!string.IsNullOrEmpty(formulaDisplayFormat))
                        ans = float.Parse(ans.ToString(formulaDisplayFormat));
                    item.SetFloat("answer", ans);
                    return ans;
                }
                catch(System.Exception)
                {
                    item.SetFloat("answer", 0);
                    return 0f;
                }
            }
            else if (answerControl == "DynamicExpr-Bool")
            {
                LambdaExpression le = null;
                object res = null;
                try
                {
                    // The formula is parsed as a parameterless expression with
                    // System.Linq.Dynamic.Core, then compiled and invoked at once; a non-boolean
                    // expression falls into the catch.
                    le = DynamicExpressionParser.ParseLambda(new ParameterExpression[0], typeof(bool), formula, new object[0]);
                    res = le.Compile().DynamicInvoke();

                    item.SetString("answer", res.ToString());
                    return res;
                }
                catch
                {
                    item.SetString("answer", "");
                    return "";
                }
            }
            else if (answerControl == "DynamicExpr-Text")
            {
                LambdaExpression le = null;
                object res = null;
                try
                {
                    // Parsed as a parameterless string expression; parse or run errors store empty
                    // text.
                    le = DynamicExpressionParser.ParseLambda(new ParameterExpression[0], typeof(string), formula, new object[0]);
                    res = le.Compile().DynamicInvoke();

                    item.SetString("answer", res.ToString());
                    return res;
                }
                catch(System.Exception)
                {
                    item.SetString("answer", "");
                    return "";
                }
            }
            else if (answerControl == "DynamicExpr-Lookup")
            {
                LambdaExpression le = null;
                object res = null;
                try
                {
                    // A lookup formula must produce an integer, which is then turned into an
                    // entry's text below.
                    le = DynamicExpressionParser.ParseLambda(new ParameterExpression[0], typeof(int), formula, new object[0]);
                    res = le.Compile().DynamicInvoke();

                    // With "text|id" entries the integer is matched against each id and replaced
                    // by that entry's text; for example, result 8 with entry "No|8" gives "No",
                    // and an unmatched result stays numeric. Without ids the integer indexes the
                    // list directly, and an index outside the list ends in the catch.
                    string[] qList = lookupList[0].String.Split('|');
                    if (qList.Length > 1) // has optionId
                    {
                        for (int ix = 0; ix < lookupList.Count; ix++)
                        {
                            qList = lookupList[ix].String.Split('|');
                            if (res.ToString() == qList[1])
                            {
                                res = qList[0];
                            }
                        }
                    }
                    else
                    {
                        res = lookupList[(int)res].String;
                    }

                    item.SetString("answer", res.ToString());
                    return res;
                }
                catch (System.Exception)
                {
                    item.SetString("answer", "");
                    return "";
                }
            }

            return "";
        }

        /// <summary>
        /// Removes the stored listener token from the document database and drops the NA, formula,
        /// dynamic-expression and new-item handlers; the value, warning, list, error and section
        /// handlers are not cleared.
        /// </summary>
        public void Dispose()
        {
            UserSession.DocDatabase.RemoveChangeListener(_cancelToken);
            _query = null;

            SetQuestionNA = null;
            SetFormulaQuestion = null;
            SetDynamicExpressionQuestion = null;
            NewItemAdded = null;
        }
    }
}
