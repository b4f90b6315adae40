using System.Collections.Generic;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    // The "Failed Items" list: questions failed by the inspector (itemFailed), failing the inspection
    // (inspectionFailed) or with failed reasons, the same test Helpers.GetSectionItemInfo counts as errors.
    public class FailedQuestionQuery : BaseQuery<QuestionCellModel>
    {
        public FailedQuestionQuery(CouchbaseContext userSession, long qqi_Id, string sortedBy) : base(userSession, qqi_Id, sortedBy)
        {
            SectionList = Helpers.GetSections(UserSession.DocDatabase, Qqi_Id);
        }

        public override IQuery GetQuery()
        {
            return QueryBuilder.Select(Constants.QuestionResult)
                .From(DataSource.Database(UserSession.DocDatabase))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(Qqi_Id))));
        }

        public override QuestionCellModel QuestionItem(DictionaryObject item)
        {
            if (!IsFailed(item))
            {
                return null;
            }

            var sectionName = string.Empty;
            var qsi_Id = item["qsi_Id"].Long;
            if (qsi_Id != LastSectionId)
            {
                sectionName = GetSectionName(item);
                LastSectionId = qsi_Id;
            }

            return new QuestionCellModel(item, sectionName, true, false);
        }

        public override IEnumerable<QuestionCellModel> EnumerateItems(IArray items)
        {
            var lastSectionId = 0L;
            if (items != null)
            {
                for (var i = 0; i < items.Count; i++)
                {
                    var item = items.GetDictionary(i);
                    if (!IsFailed(item))
                    {
                        continue;
                    }

                    var sectionName = string.Empty;
                    var qsi_Id = item["qsi_Id"].Long;
                    if (qsi_Id != lastSectionId)
                    {
                        sectionName = GetSectionName(item);
                        lastSectionId = qsi_Id;
                    }

                    yield return new QuestionCellModel(item, sectionName, true, false);
                }
            }
        }

        private static bool IsFailed(DictionaryObject item)
        {
            return item[Constants.InspectionFailedProperty].Boolean || item["itemFailed"].Boolean
                || Helpers.GetFailedReasonCount(item["failedReasons"].String) > 0;
        }

        private string GetSectionName(DictionaryObject item)
        {
            return SectionList.TryGetValue(item["qsi_Id"].Long, out var section) ? section.SectionName : item["sectionName"].String;
        }
    }
}
