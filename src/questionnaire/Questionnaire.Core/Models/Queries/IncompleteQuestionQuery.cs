/*
 * Lists the questions of one questionnaire instance that are still incomplete, each run headed by
 * its section name. GetQuery picks every questionnaire document for the Qqi_Id. QuestionItem or
 * EnumerateItems then keep an item only if its section is applicable and the item is marked
 * incomplete, is not N/A and did not fail inspection. QuestionItem compares against the inherited
 * LastSectionId across calls, while EnumerateItems keeps its own tracker for each enumeration.
 */
using System;
using System.Collections.Generic;
using Couchbase.Lite;
using Couchbase.Lite.Query;

using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    public class IncompleteQuestionQuery : BaseQuery<QuestionCellModel>
    {
        public IncompleteQuestionQuery(CouchbaseContext userSession, long qqi_Id)
            : base(userSession, qqi_Id, "")
        {
            IsIncompleteSection = true;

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
            var qsi_Id = item["qsi_Id"].Long;
            // A section marked not applicable hides all of its questions, whatever their own flags
            // are.
            if (SectionList[qsi_Id].NotApplicable) return null;

            // Any one of these three checks drops the item, so an incomplete question that is also
            // N/A or failed inspection is not listed.
            if (!item["incomplete"].Boolean) return null;
            if (item["na"].Boolean) return null;
            if (item["inspectionFailed"].Boolean) return null;

            var sectionName = string.Empty;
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
                // Sections are read again from the database on each enumeration instead of being
                // taken from SectionList, so they reflect the database at enumeration time.
                var sections = Helpers.GetSections(UserSession.DocDatabase, Qqi_Id);
                for (var i = 0; i < items.Count; i++)
                {
                    var item = items.GetDictionary(i);
                    var qsi_Id = item["qsi_Id"].Long;

                    if (sections[qsi_Id].NotApplicable) continue;

                    if (!item["incomplete"].Boolean) continue;
                    if (item["na"].Boolean) continue;
                    if (item["inspectionFailed"].Boolean) continue;

                    var sectionName = string.Empty;
                    // With qsi_Id values 3, 3, 4, the first and third items carry names and the
                    // second gets an empty one; because the tracker starts at 0, the first item
                    // gets its name unless its qsi_Id is 0.
                    if (qsi_Id != lastSectionId)
                    {
                        sectionName = sections[qsi_Id].SectionName;
                        lastSectionId = qsi_Id;
                    }

                    yield return (new QuestionCellModel(items.GetDictionary(i), sectionName, true, false));
                }
            }
        }
    }
}
