/*
 * Selects the questions shown on the submit view of one questionnaire. Only rows flagged
 * showOnSubmitView are kept, and the question titled "NRI Photos" acts as a switch: a canceled
 * inspection shows only that question, and any other shows everything except it.
 */
using System;
using System.Collections.Generic;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    public class SubmitViewQuestionQuery : BaseQuery<QuestionCellModel>
    {
        bool IsCanceled { get; set; }
        /// <summary>
        /// isCanceled defaults to false, so callers that omit it get the non-canceled list.
        /// </summary>
        public SubmitViewQuestionQuery(CouchbaseContext userSession, long qqi_Id, bool isCanceled = false) : base(userSession, qqi_Id)
        {
            IsCanceled = isCanceled;
            SectionList = Helpers.GetSections(UserSession.DocDatabase, Qqi_Id);
        }

        public override IQuery GetQuery()
        {
            return QueryBuilder.Select(Util.Constants.QuestionResult)
                .From(DataSource.Database(UserSession.DocDatabase))
                .Where(Util.Constants.TypeProperty.EqualTo(Expression.String(Util.Constants.QuestionnaireType))
                .And(Util.Constants.Qqi_IdProperty.EqualTo(Expression.Long(Qqi_Id))));
        }

        public override QuestionCellModel QuestionItem(DictionaryObject item)
        {
            if (item["showOnSubmitView"].Boolean != true)
            {
                return null;
            }
            else if (IsCanceled && item["question"].String != "NRI Photos")
            {
                return null;
            }
            else if (!IsCanceled && item["question"].String == "NRI Photos")
            {
                return null;
            }

            return new QuestionCellModel(item, string.Empty, true, false);
        }

        /// <summary>
        /// Rows rejected by QuestionItem come back as null and are skipped; the order follows the
        /// query result.
        /// </summary>
        public override IEnumerable<QuestionCellModel> EnumerateItems(IArray items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                var model = QuestionItem(items.GetDictionary(i));
                if (model != null)
                {
                    yield return model;
                }
            }
        }
    }
}
