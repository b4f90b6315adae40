using Couchbase.Lite;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    // The "Failed Items" list: questions failed by the inspector (itemFailed), failing the inspection
    // (inspectionFailed) or with failed reasons, the same test Helpers.GetSectionItemInfo counts as errors.
    public class FailedQuestionQuery : SearchQuestionQuery
    {
        public FailedQuestionQuery(CouchbaseContext userSession, long qqi_Id, string sortedBy) : base(userSession, qqi_Id, "", sortedBy)
        {
        }

        protected override bool IsFound(DictionaryObject item)
        {
            return item[Constants.InspectionFailedProperty].Boolean || item["itemFailed"].Boolean
                || Helpers.GetFailedReasonCount(item["failedReasons"].String) > 0;
        }
    }
}
