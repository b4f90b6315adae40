/*
 * Lists the questions of a single section (Qsi_Id) of one questionnaire instance, inserting a
 * sub-header name wherever it changes. GetQuery returns every questionnaire document for the
 * instance, and the section filter is applied per item in QuestionItem or EnumerateItems. Both can
 * hide N/A questions, both hide questions flagged for the submit view except NRI Photos, and both
 * emit a sub-header only on the first item of each run. EnumerateItems also drops N/A answers set
 * by the system, which QuestionItem keeps unless HideNAQuestion is on.
 */
using System;
using System.Collections.Generic;
using Couchbase.Lite;
using Couchbase.Lite.Query;

using Questionnaire.Core.Models;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    public class SectionQuestionQuery : BaseQuery<QuestionCellModel>
    {
        /// <summary>
        /// Section whose questions are kept; items from any other section are dropped.
        /// </summary>
        private long Qsi_Id { get; set; }
        /// <summary>
        /// When true, every N/A question is hidden, whether a user or the system set it.
        /// </summary>
        private bool HideNAQuestion { get; set; }

        public SectionQuestionQuery(CouchbaseContext userSession, long qqi_Id, long qsi_Id, bool hideNAQuestion)
            : base(userSession, qqi_Id, "")
        {
            Qsi_Id = qsi_Id;
            HideNAQuestion = hideNAQuestion;
        }

        public override IQuery GetQuery()
        {
            return QueryBuilder.Select(Constants.QuestionResult)
                .From(DataSource.Database(UserSession.DocDatabase))
                .Where(
                    Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                    .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(Qqi_Id)))
                );
        }

        public override QuestionCellModel QuestionItem(DictionaryObject item)
        {
            var naValue = item["warningValue"].String != "";

            if (HideNAQuestion && item["na"].Boolean)
                return null;

            if (item["qsi_Id"].Long != Qsi_Id)
                return null;

            // Questions set to show in the submit view are hidden here, except NRI Photos
            if (item["showOnSubmitView"].Boolean && item["question"].String != "NRI Photos")
                return null;

            // A missing subHeader is treated as an empty string, so it compares equal to an empty
            // sub-header.
            var currentSubHeader = item["subHeader"] == null ? "" : item["subHeader"].String;
            // LastSubHeader is kept between calls, so a run of items with the same sub-header
            // shows it only on the first item.
            if (currentSubHeader == LastSubHeader)
            {
                return new QuestionCellModel(item, "", true, false);
            }
            else
            {
                LastSubHeader = currentSubHeader;
                return new QuestionCellModel(item, currentSubHeader, true, false);
            }
        }

        public override IEnumerable<QuestionCellModel> EnumerateItems(IArray items)
        {
            // Starts empty, so leading items without a sub-header get no heading; for example,
            // sub-headers "", "A", "A", "B" give headings "", "A", "", "B".
            var lastSubHeader = "";
            if (items != null)
            {
                for (var i = 0; i < items.Count; i++)
                {
                    var item = items.GetDictionary(i);
                    if (item["qsi_Id"].Long != Qsi_Id)
                        continue;

                    if (HideNAQuestion && item["na"].Boolean)
                        continue;

                    // Questions set to show in the submit view are hidden here, except NRI Photos
                    if (item["showOnSubmitView"].Boolean && item["question"].String != "NRI Photos")
                        continue;

                    // Runs after the HideNAQuestion check, so even with that flag off, N/A answers
                    // set by the system are still dropped here.
                    if (item["na"].Boolean && item["naSetBySys"].Boolean)
                        continue;

                    var currentSubHeader = item["subHeader"] == null ? "" : item["subHeader"].String;
                    if (currentSubHeader == lastSubHeader)
                    {
                        yield return new QuestionCellModel(items.GetDictionary(i), "", true, false);
                    }
                    else
                    {
                        yield return new QuestionCellModel(items.GetDictionary(i), currentSubHeader, true, false);
                        // Updated after the yield; the iterator resumes here before reading the
                        // next item, so the next comparison sees the new value.
                        lastSubHeader = currentSubHeader;
                    }

                }
            }
        }
    }
}
