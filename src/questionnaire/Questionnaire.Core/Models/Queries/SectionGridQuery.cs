/*
 * Selects the questions of one questionnaire and keeps only those whose qs_Id equals the id given
 * to the constructor, each without a subheader.
 */
using System;
using Couchbase.Lite;
using Couchbase.Lite.Query;

namespace Questionnaire.Core.Models
{
    public class SectionGridQuery : BaseQuery<QuestionCellModel>
    {
        long Qs_Id { get; set; }
        public SectionGridQuery(CouchbaseContext userSession, long qqi_Id, long qs_Id) : base(userSession, qqi_Id)
        {
            Qs_Id = qs_Id;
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
            // Rows with another qs_Id are rejected by returning null, which EnumerateItems drops.
            if (item["qs_Id"].Long != Qs_Id)
            {
                return null;
            }
            
            return new QuestionCellModel(item, "", true, false);
        }

        public override System.Collections.Generic.IEnumerable<QuestionCellModel> EnumerateItems(IArray items)
        {
            // A null items array counts as zero rows, so enumeration yields nothing instead of
            // throwing.
            for (var i = 0; i < (items?.Count ?? 0); i++)
            {
                var question = QuestionItem(items.GetDictionary(i));
                if (question != null)
                    yield return question;
            }
        }
    }
}
