/*
 * Builds the question list of one questionnaire, grouping consecutive questions under section
 * subheaders. The constructor loads the section table for Qqi_Id, which both QuestionItem and
 * EnumerateItems consult by each question's qsi_Id. GetQuery selects questionnaire documents for
 * this Qqi_Id; QuestionItem filters and labels one row at a time, while EnumerateItems labels
 * every row without filtering.
 */
using System;
using System.Collections.Generic;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    public class AllQuestionQuery : BaseQuery<QuestionCellModel>
    {
        bool HideNAQuestion { get; set; }
        public AllQuestionQuery(CouchbaseContext userSession, long qqi_Id, bool hideNAQuestion) : base(userSession, qqi_Id)
        {
            HideNAQuestion = hideNAQuestion;
            // Must be loaded before any item is read, since every lookup below indexes it by
            // qsi_Id.
            SectionList = Helpers.GetSections(UserSession.DocDatabase, Qqi_Id);
        }

        public override IQuery GetQuery()
        {
            return QueryBuilder.Select(Util.Constants.QuestionResult)
                .From(DataSource.Database(UserSession.DocDatabase))
                .Where(Util.Constants.TypeProperty.EqualTo(Expression.String( Util.Constants.QuestionnaireType ))
                .And(Util.Constants.Qqi_IdProperty.EqualTo(Expression.Long(Qqi_Id))));
        }

        /// <summary>
        /// Returns null for placeholder questions, NA questions when hiding them, submit-view
        /// questions, questions in hidden sections, and sections outside SectionCategory unless it
        /// is "ALL".
        /// </summary>
        public override QuestionCellModel QuestionItem(DictionaryObject item)
        {
            if (item["question"].String.Contains("Placeholder"))
            {
                return null;
            }
            else if (HideNAQuestion && item["na"].Boolean == true)
            {
                return null;
            }
            else if (item["showOnSubmitView"].Boolean == true)
            {
                return null;
            }

            long qsi_Id = item.GetLong("qsi_Id");
            bool isVisible = SectionList[qsi_Id].IsVisible;
                
            if (!isVisible)
            {
                return null;
            }
            else if (SectionCategory != "ALL" && SectionList[qsi_Id].SectionCategory != SectionCategory)
            {
                return null;
            }

            bool disableQuestion = SectionList[qsi_Id].NotApplicable;
            string sectionSuffix = SectionList[item.GetLong("qsi_Id")].SectionSuffix;
            // The suffix is joined with a space only when present, e.g. section "Roof" with suffix
            // "2" gives "Roof 2", and with no suffix just "Roof".
            string subHeader = SectionList[item.GetLong("qsi_Id")].SectionName + ((string.IsNullOrEmpty(sectionSuffix)) ? "" : " ") + sectionSuffix;

            // Only the first question of a run in the same section carries the subheader;
            // LastSubHeader persists between calls, so rows must be passed in list order.
            if (subHeader == LastSubHeader)
            {
                return new QuestionCellModel(item, string.Empty, false, disableQuestion);
            }

            LastSubHeader = subHeader;

            return new QuestionCellModel(item, subHeader, false, disableQuestion);
        }

        /// <summary>
        /// Unlike QuestionItem, applies none of the filters and keeps its own lastSubHeader, which
        /// starts empty on each enumeration.
        /// </summary>
        public override IEnumerable<QuestionCellModel> EnumerateItems(IArray items)
        {
            string lastSubHeader = "";

            if (items != null)
            {
                
                for(int i = 0; i < items.Count; i++) 
                {
                    DictionaryObject item = items.GetDictionary(i);

                    bool disableQuestion = SectionList[item.GetLong("qsi_Id")].NotApplicable;
                    string sectionSuffix = SectionList[item.GetLong("qsi_Id")].SectionSuffix;
                    string subHeader = SectionList[item.GetLong("qsi_Id")].SectionName + ((string.IsNullOrEmpty(sectionSuffix)) ? "" : " ") + sectionSuffix;

                    if (subHeader == lastSubHeader)
                    {
                        // A repeat of the previous section gets an empty subheader, so the header
                        // shows once per run.
                        yield return new QuestionCellModel(items.GetDictionary(i), string.Empty, false, disableQuestion);
                        continue;
                    }

                    yield return new QuestionCellModel(items.GetDictionary(i), subHeader, false, disableQuestion);
                    lastSubHeader = subHeader;
                }
            }
        }
    }
}
