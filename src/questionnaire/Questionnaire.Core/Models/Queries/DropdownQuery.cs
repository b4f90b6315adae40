/*
 * Supplies dropdown options: GetQuery selects the questionnaire document with the given qqi_Id,
 * and EnumerateItems turns a string array into TModel instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Couchbase.Lite;
using Couchbase.Lite.Query;
using Couchbase.Lite.Sync;

using Questionnaire.Core.Util;


namespace Questionnaire.Core.Models
{
    public class DropdownQuery<TModel> : BaseQuery<TModel>
    {
        public DropdownQuery(CouchbaseContext userSession, long qqi_Id)
            : base(userSession, qqi_Id, string.Empty)
        {
        }

        public override IQuery GetQuery()
        {
            return QueryBuilder.Select(Constants.QuestionResult)
                               .From(DataSource.Database(UserSession.DocDatabase))
                               .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                               .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(Qqi_Id))));
        }

        /// <summary>
        /// Each item is built by reflection from (index, text, false, empty string), so TModel
        /// needs a public (int, string, bool, string) constructor such as DropdownCellModel's. A
        /// null array yields nothing.
        /// </summary>
        public override IEnumerable<TModel> EnumerateItems(IArray items)
        {
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var text = items.GetString(i);
                    yield return (TModel)Activator.CreateInstance(typeof(TModel), new object[]{ i, text, false, string.Empty });
                }
            }
        }
    }
}
