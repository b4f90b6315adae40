/*
 * Base for the query objects that QuestionModel runs: a subclass builds the Couchbase Lite query,
 * and QuestionModel passes each dictionary in a result's "questions" array to QuestionItem.
 * QuestionModel also reads SortedBy to decide how the resulting cells are grouped.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using System.Collections.Generic;


namespace Questionnaire.Core.Models
{
    public abstract class BaseQuery<TModel>
    {
        public abstract IQuery GetQuery();
        public abstract IEnumerable<TModel> EnumerateItems(IArray items);
        protected CouchbaseContext UserSession { get; set; }

        public long Qqi_Id { get; set; }

        public long Qsi_Id { get; set; }

        public bool ShowCommentItem { get; set; }

        public string SortedBy { get; set; }

        public string SectionCategory { get; set; }

        public Dictionary<long, SectionInfo> SectionList { get; set; }

        public bool IsIncompleteSection { get; set; }

        protected long LastSectionId { get; set; }

        protected string LastSubHeader { get; set; }

        public BaseQuery(CouchbaseContext userSession, long qqi_Id, string sortedBy = "")
        {
            UserSession = userSession;
            Qqi_Id = qqi_Id;
            SortedBy = sortedBy;
        }

        /// <summary>
        /// Returns null by default, and QuestionModel skips null results, so a subclass that does
        /// not override this produces no cells.
        /// </summary>
        public virtual QuestionCellModel QuestionItem(DictionaryObject item)
        {
            return null;
        }
        
        public virtual TModel GetItemProperties(TModel item)
        {
            return item;
        }
    }
}
