/*
 * Builds the Couchbase query that selects QuestionResult from questionnaire-type documents whose
 * qqi_Id equals the one passed in. It also turns a failed-reason array into model objects.
 * FailedReasonListModel combines the two: it runs GetQuery and feeds the matched question's array
 * to EnumerateItems. QuestionItem returns null.
 */
using System;
using System.Collections.Generic;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Util;
using Xamarin.Forms.Internals;

namespace Questionnaire.Core.Models {

    public class FailedReasonListQuery<TModel> : BaseQuery<TModel> {

        public FailedReasonListQuery(CouchbaseContext userSession, long qqi_Id)
            :base(userSession, qqi_Id, "") { }

        public override IQuery GetQuery() {
            // Both conditions must hold: the document type is the questionnaire type, and its
            // qqi_Id equals the stored Qqi_Id.
            IExpression whereQueryQuestionnaire = Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                                                                         .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(Qqi_Id)));

            var query = QueryBuilder.Select(Constants.QuestionResult)
                                    .From(DataSource.Database(UserSession.DocDatabase))
                                    .Where(whereQueryQuestionnaire);
            return query;
        }

        public override QuestionCellModel QuestionItem(DictionaryObject item) {
            return null;
        }

        /// <summary>
        /// Items are produced lazily, one per array element. A null array yields an empty sequence.
        /// Each element is read as a string and passed to TModel's constructor through Activator,
        /// so TModel needs a public constructor that takes one string, as FailedReasonListCellModel
        /// has. Without one, enumeration throws.
        /// </summary>
        public override IEnumerable<TModel> EnumerateItems(IArray items) {
            if (items != null) {
                for(int i = 0; i < items.Count; i ++) {
                    var item = items.GetString(i);
                    yield return (TModel)Activator.CreateInstance(typeof(TModel), new object[] { item });
                }
            }
        }
    }
}
