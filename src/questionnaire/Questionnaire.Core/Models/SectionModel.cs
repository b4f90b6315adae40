/*
 * Reads and edits the "sections" and "questions" arrays of the current project's document in a
 * Couchbase Lite database. FetchSectionsAsync runs a live query only until its first change
 * notification: it raises SectionsChanged for each result row, completes the returned task and
 * removes its listener. GetSection runs a query synchronously, and Get reads the stored document
 * directly; both pick the section whose qsi_Id matches. ProcessQuickAccept, SaveNotApplicableValue
 * and Save each load the document by UserSession.ProjectItem.ProjectDocId, copy the array to
 * mutable form, replace matching entries and save the whole array back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    //Base Abstract Class  TParam : Class Param(CBL) to be passed in the consructure
    public abstract class BaseModel<TParameter>
    {
        //Readonly Tparam
        protected readonly TParameter _param;

        //Construtor for Class
        protected BaseModel(TParameter param)
        {
            _param = param;
        }

        //Default Constructure
        public BaseModel()
        {

        }
    }

    //sealed cant be inherited , Section is the class generic TQueryModel
    public sealed class SectionModel<TQueryModel> : BaseModel<CouchbaseContext>, IDisposable
    {
        /// <summary>
        /// The query from the most recent FetchSectionsAsync or GetSection call; each call
        /// overwrites it, and Dispose clears it.
        /// </summary>
        private IQuery _query;
        /// <summary>
        /// Token of the listener registered by the most recent FetchSectionsAsync call.
        /// </summary>
        private ListenerToken _cancelToken;

        /// <summary>
        /// The session given to the constructor; the document methods below reach the database and
        /// current project through it.
        /// </summary>
        public CouchbaseContext UserSession => _param;
        //Tasks Adder Events
        public event EventHandler<CollectionEventArgs<TQueryModel>> SectionsChanged;

        public event EventHandler<TQueryModel> SectionChanged;

        public SectionModel(CouchbaseContext session) : base(session) { }
        //Method for Sending the Task Completion Source
        public Task FetchSectionsAsync(BaseQuery<TQueryModel> query)
        {
            //Create task Completion with Bool

            var tcs = new TaskCompletionSource<bool>();
            var liveQuery = query.GetQuery();
            _query = liveQuery;
            Task<bool> source = tcs.Task;
            // Declared before the lambda so the handler can capture the variable and unregister
            // itself with the token it holds once AddChangeListener returns.
            ListenerToken token = default(ListenerToken);
            token = liveQuery.AddChangeListener(null, (sender, args) =>
            {
                // Each result row raises SectionsChanged separately, with that row's "sections"
                // array turned into TQueryModel items by the query's EnumerateItems.
                foreach (var row in args.Results)
                {
                    var test = row.GetArray("sections");
                    var input = query.EnumerateItems(test);
                    var lea = new CollectionEventArgs<TQueryModel>(input);
                    SectionsChanged?.Invoke(this, lea);
                }

                // Exchange swaps tcs to null, so only the first callback to reach this line
                // completes the task; any later one gets null and skips SetResult, which would
                // throw on an already-completed task.
                TaskCompletionSource<bool> old = Interlocked.Exchange(ref tcs, null);
                old?.SetResult(true);
                // Removing the listener after the first notification makes the live query a
                // one-shot fetch.
                liveQuery.RemoveChangeListener(token);
            });
            _cancelToken = token;

            // The task completes only after the first batch of results has been raised through
            // SectionsChanged.
            return source;
        }

        public SectionCellModel GetSection(BaseQuery<TQueryModel> query)
        {
            SectionCellModel section = null;
            var tcs = new TaskCompletionSource<bool>();
            _query = query.GetQuery();
            // Execute runs synchronously; ToList loads every row before the scan.
            var queryResult = _query.Execute().ToList();
            foreach (var row in queryResult)
            {
                var test = row.GetArray("sections");

                // The break leaves only the inner loop, so a match in a later row replaces one
                // from an earlier row; null is returned when nothing matches query.Qsi_Id.
                for (int sec = 0; sec < test.Count; sec++)
                {
                    if (test[sec].Dictionary.GetLong("qsi_Id") == query.Qsi_Id)
                    {
                        // Built with a new SectionItemInfo, whereas Get loads the item info
                        // through Helpers.GetSectionItemInfo.
                        section = new SectionCellModel(test[sec].Dictionary, new SectionItemInfo());
                        break;
                    }
                }
            }

            return section;
        }

        public void ProcessQuickAccept(SectionCellModel cell)
        {
            if (UserSession.ProjectItem.ProjectDocId == null)
            {
                throw new InvalidOperationException("Unable to find current project");
            }

            using (var document = UserSession.DocDatabase.GetDocument(UserSession.ProjectItem.ProjectDocId))
            {
                using (var documentPropecrties = document.ToMutable())
                {
                    // A missing "questions" array falls back to an empty one, so the loop does
                    // nothing and an empty array is saved.
                    var questions = document.GetArray("questions") ?? new MutableArrayObject();
                    var mutableQuestions = questions.ToMutable();
                    // The loop does not stop at a match, so every question whose qsi_Id equals the
                    // cell's is processed.
                    for (int index = 0; index < questions.LongCount(); index++)
                    {
                        if (questions[index]["qsi_Id"].Long == cell.Qsi_Id)
                        {
                            var question = questions.GetDictionary(index);
                            var mutableQuestion = question.ToMutable();
                            // Only incomplete questions change: for a Radio control with a
                            // non-empty quickAcceptValue such as "2", answer becomes 2 and
                            // incomplete becomes false. int.Parse throws FormatException on
                            // non-numeric text, which ends the method before the save.
                            if (question.GetBoolean("incomplete"))
                            {
                                if (!string.IsNullOrEmpty(question.GetString("quickAcceptValue")))
                                {
                                    var controlType = question.GetString("answerControl");
                                    if (controlType == "Radio")
                                    {
                                        mutableQuestion.SetInt("answer", int.Parse(question.GetString("quickAcceptValue")));
                                        mutableQuestion.SetBoolean("incomplete", false);
                                    }
                                }

                                // Written back for every incomplete question, even when nothing
                                // was set, which leaves that entry unchanged.
                                mutableQuestions.SetDictionary(index, mutableQuestion);
                            }
                        }
                    }
                    // The whole rebuilt array replaces the stored one, and the document is saved
                    // in one call.
                    documentPropecrties.SetArray("questions", mutableQuestions);
                    UserSession.DocDatabase.Save(documentPropecrties);
                }
            }

            // After the save, the cell's item info is reloaded from the database, the cell's
            // NotApplicable flag is reapplied, and its change notification is raised so
            // subscribers see the new state.
            cell.SectionItem = Helpers.GetSectionItemInfo(UserSession.DocDatabase, UserSession.ProjectItem.Qqi_Id, cell.Qsi_Id);
            cell.SectionItem.SetNotApplicable(cell.NotApplicable);
            cell.RasiseSectionItemChanged();
        }

        public bool SaveNotApplicableValue(long qsi_Id, bool notApplicable)
        {
            // Becomes true once any section with this qsi_Id is found; the document is saved
            // whether or not one was.
            bool isSaved = false;
            using (var document = UserSession.DocDatabase.GetDocument(UserSession.ProjectItem.ProjectDocId))
            {
                using (var documentPropecrties = document.ToMutable())
                {
                    var sections = document.GetArray("sections") ?? new MutableArrayObject();
                    var mutableSections = sections.ToMutable();
                    for (int index = 0; index < sections.LongCount(); index++)
                    {
                        // Every matching section gets the flag, not only the first.
                        if (sections[index]["qsi_Id"].Long == qsi_Id)
                        {
                            var section = sections.GetDictionary(index);
                            var mutableSection = section.ToMutable();
                            mutableSection.SetBoolean("na", notApplicable);
                            mutableSections.SetDictionary(index, mutableSection);
                            isSaved = true;
                        }
                    }
                    documentPropecrties.SetArray("sections", mutableSections);
                    UserSession.DocDatabase.Save(documentPropecrties);
                }
            }

            return isSaved;
        }

        public SectionCellModel Get(long qsi_Id)
        {
            SectionCellModel section = null;
            using (var document = UserSession.DocDatabase.GetDocument(UserSession.ProjectItem.ProjectDocId))
            {
                // A document without "sections" yields an empty array, so null is returned.
                var sections = document.GetArray("sections") ?? new MutableArrayObject();
                for (int index = 0; index < sections.LongCount(); index++)
                {
                    if (sections[index]["qsi_Id"].Long == qsi_Id)
                    {
                        section = new SectionCellModel(sections.GetDictionary(index), Helpers.GetSectionItemInfo(UserSession.DocDatabase, UserSession.ProjectItem.Qqi_Id, qsi_Id));
                        break;
                    }
                }
            }

            return section;
        }

        public void Save(SectionCellModel cell)
        {
            // Admin sessions return without writing anything.
            if (UserSession.UserCtx.IsAdmin)
            {
                return;
            }

            if (UserSession.ProjectItem.ProjectDocId == null)
            {
                throw new InvalidOperationException("Unable to find current project");
            }

            using (var document = UserSession.DocDatabase.GetDocument(UserSession.ProjectItem.ProjectDocId))
            {
                using (var documentPropecrties = document.ToMutable())
                {
                    var sections = document.GetArray("sections") ?? new MutableArrayObject();
                    var mutableSections = sections.ToMutable();
                    for (int index = 0; index < sections.LongCount(); index++)
                    {
                        // Name, suffix and NA flag are copied from the cell onto every section
                        // entry with the cell's qsi_Id; their other fields are kept.
                        if (sections[index]["qsi_Id"].Long == cell.Qsi_Id)
                        {
                            var section = sections.GetDictionary(index);
                            var mutableSection = section.ToMutable();
                            mutableSection.SetString("sectionName", cell.SectionName);
                            mutableSection.SetString("sectionSuffix", cell.SectionSuffix);
                            mutableSection.SetBoolean("na", cell.NotApplicable);
                            mutableSections.SetDictionary(index, mutableSection);
                        }
                    }

                    documentPropecrties.SetArray("sections", mutableSections);
                    UserSession.DocDatabase.Save(documentPropecrties);
                }
            }
        }

        /// <summary>
        /// Clears every SectionsChanged subscriber and the stored query reference.
        /// </summary>
        public void Dispose()
        {
            SectionsChanged = null;
            _query = null;
        }
    }
}
