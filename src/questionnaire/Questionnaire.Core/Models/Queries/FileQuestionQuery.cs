/*
 * Lists the file-attachment questions of one questionnaire instance, grouped under section names.
 * GetQuery selects every questionnaire document with the instance's Qqi_Id. Each row then goes
 * through QuestionItem, or a whole array through EnumerateItems, and both drop non-attachments and
 * N/A answers set by the system. Both give a section name only to the first item of each run of
 * equal qsi_Id, so rows must arrive ordered by section for each name to show once.
 */
using System;
using System.Collections.Generic;
using Couchbase.Lite;
using Couchbase.Lite.Query;

using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    public class FileQuestionQuery : BaseQuery<QuestionCellModel>
    {
        public FileQuestionQuery(CouchbaseContext userSession, long qqi_Id)
            : base(userSession, qqi_Id, "")
        {
            // Loaded once here because QuestionItem looks up section names by qsi_Id on each call.
            SectionList = Helpers.GetSections(UserSession.DocDatabase, Qqi_Id);            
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
            if (!Helpers.IsAttachment(item))
                return null;

            // An N/A answer is dropped only when the system set it; an attachment a user marked
            // N/A still appears.
            if (item["na"].Boolean && item["naSetBySys"].Boolean)
                return null;

            var sectionName = string.Empty;
            var qsi_Id = item["qsi_Id"].Long;
            // For qsi_Id 5, 5, 7 the names come out as the section-5 name, empty, then the
            // section-7 name; LastSectionId persists across calls, so the grouping spans a whole
            // run of rows.
            if (qsi_Id != LastSectionId)
            {
                sectionName = SectionList[qsi_Id].SectionName;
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
                    if (!Helpers.IsAttachment(item))
                        continue;

                    if (item["na"].Boolean && item["naSetBySys"].Boolean)
                        continue;

                    var sectionName = string.Empty;
                    var qsi_Id = item["qsi_Id"].Long;
                    if (qsi_Id != lastSectionId)
                    {
                        // Unlike QuestionItem, the name is read from the item itself, and the
                        // tracker is local, so each enumeration restarts from 0.
                        sectionName = item["sectionName"].String;
                        lastSectionId = qsi_Id;
                    }

                    yield return new QuestionCellModel(item, sectionName, true, false);
                }
            }
        }
    }
}
