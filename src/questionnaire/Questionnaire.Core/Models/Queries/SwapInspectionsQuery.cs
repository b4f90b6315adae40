/*
 * Selects the inspection columns of every questionnaire document sharing the given recipe id,
 * regardless of the Qqi_Id passed to the base, and turns each row into a TModel.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using System;
using System.Collections.Generic;

namespace Questionnaire.Core.Models
{
    public class SwapInspectionsQuery<TModel> : BaseQuery<TModel>
    {
        long RecipeId { get; set; }
        public SwapInspectionsQuery(CouchbaseContext userSession, long qqi_Id, long recipeId) : base(userSession, qqi_Id)
        {
            RecipeId = recipeId;
        }

        public override IQuery GetQuery()
        {
            // Seven result columns are selected; the row keys they produce must match those the
            // model constructor reads.
            return QueryBuilder.Select(Util.Constants.Qqi_IdResult, Util.Constants.StatusResult, Util.Constants.RecipeIdResult, Util.Constants.IKeyResult,
                    Util.Constants.ProjectNameResult, Util.Constants.InspectionStatusResult, Util.Constants.SwapQqi_IdResult)
                .From(DataSource.Database(UserSession.DocDatabase))
                .Where(Util.Constants.TypeProperty.EqualTo(Expression.String(Util.Constants.QuestionnaireType))
                .And(Util.Constants.RecipeIdProperty.EqualTo(Expression.Long(RecipeId))));
        }

        public override IEnumerable<TModel> EnumerateItems(IArray items)
        {
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    DictionaryObject item = items.GetDictionary(i);
                    // TModel needs a constructor taking the row dictionary as its single argument,
                    // as SwapInspectionsCellModel has.
                    yield return (TModel)Activator.CreateInstance(typeof(TModel), item);
                }
            }
        }
    }
}
