/*
 * Selects one inspection's questionnaire documents by type and Qqi_Id. It turns a string array
 * into models through TModel's single-string constructor, such as LookupCommentCellModel's.
 */
using System;
using System.Collections.Generic;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    // The inspection's questions; EnumerateItems turns a predefinedCommentList into cells.
    public class LookupCommentQuery<TModel> : BaseQuery<TModel>
    {
        public LookupCommentQuery(CouchbaseContext userSession, long qqi_Id) : base(userSession, qqi_Id, "") { }

        public override IQuery GetQuery()
        {
            return QueryBuilder.Select(Constants.QuestionResult)
                .From(DataSource.Database(UserSession.DocDatabase))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(Qqi_Id))));
        }

        public override IEnumerable<TModel> EnumerateItems(IArray items)
        {
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // The constructor is looked up at run time, so a TModel without a string
                    // constructor throws MissingMethodException while the items are enumerated,
                    // not when the query is built. A null array yields nothing.
                    yield return (TModel)Activator.CreateInstance(typeof(TModel), new object[] { items.GetString(i) });
                }
            }
        }
    }
}
