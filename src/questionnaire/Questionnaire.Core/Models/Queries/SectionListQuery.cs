/*
 * Selects the sections array of one inspection's questionnaire document. Each kept section is
 * built as TModel from the section dictionary and a new, empty SectionItemInfo.
 */
using System;
using System.Collections.Generic;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    // The inspection's sections[]; EnumerateItems keeps those of SectionCategory ("ALL" or none set: every section).
    public class SectionListQuery<TModel> : BaseQuery<TModel>
    {
        public SectionListQuery(CouchbaseContext userSession, long qqi_Id, long qsi_Id) : base(userSession, qqi_Id)
        {
            Qsi_Id = qsi_Id;
        }

        public override IQuery GetQuery()
        {
            return QueryBuilder.Select(Constants.SectionResult)
                .From(DataSource.Database(UserSession.DocDatabase))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(Qqi_Id))));
        }

        public override IEnumerable<TModel> EnumerateItems(IArray items)
        {
            if (items != null)
            {
                // Category matching is exact. When a category other than ALL is set, a section
                // with no sectionCategory is dropped, since its null never equals that category.
                var allCategories = string.IsNullOrEmpty(SectionCategory) || SectionCategory == "ALL";
                for (int i = 0; i < items.Count; i++)
                {
                    var section = items.GetDictionary(i);
                    if (!allCategories && section.GetString("sectionCategory") != SectionCategory)
                    {
                        continue;
                    }

                    // TModel needs a constructor taking the section dictionary and a
                    // SectionItemInfo; otherwise Activator throws MissingMethodException during
                    // enumeration.
                    yield return (TModel)Activator.CreateInstance(typeof(TModel), new object[] { section, new SectionItemInfo() });
                }
            }
        }
    }
}
