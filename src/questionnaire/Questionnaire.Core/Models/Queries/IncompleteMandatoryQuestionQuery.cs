/*
 * Lists questions that still block submission. GetQuery selects the questionnaire document for one
 * qqi_Id. EnumerateItems walks a questions array and keeps the incomplete items, while
 * QuestionItem judges one question at a time against the mandatory rules. Both emit
 * QuestionCellModel rows whose group text carries the section name only on the first row of each
 * section run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Couchbase.Lite;
using Couchbase.Lite.Query;
using Couchbase.Lite.Sync;

using Questionnaire.Core.Util;



namespace Questionnaire.Core.Models
{
    /*
     * 1. Find all questions that are either mandatory or have mandatory attachment
     * 2. Find all questions either complete flag is false or missing fileCount or everything.
     * 
     */
    public class IncompleteMandatoryQuestionQuery : BaseQuery<QuestionCellModel>
    {
        public IncompleteMandatoryQuestionQuery(CouchbaseContext userSession, long qqi_Id)
            : base(userSession, qqi_Id, string.Empty)
        {
            IsIncompleteSection = true;

            // Sections are loaded once here for QuestionItem, while EnumerateItems reloads them on
            // every call.
            SectionList = Helpers.GetSections(UserSession.DocDatabase, Qqi_Id);
        }

        public override IQuery GetQuery()
        {
            return QueryBuilder.Select(Constants.QuestionResult)
                               .From(DataSource.Database(UserSession.DocDatabase))
                               .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                               .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(Qqi_Id))));
        }

    
        public override IEnumerable<QuestionCellModel> EnumerateItems(IArray items)
        {
            long lastSectionId = 0;
            if (items != null)
            {
                var sections = Helpers.GetSections(UserSession.DocDatabase, Qqi_Id);

                for (int i = 0; i < items.Count; i++)
                {
                    var item = items.GetDictionary(i);

                    var qsi_Id = item[Constants.Qsi_IdProperty].Long;
                    // Skips items in a not-applicable section, complete items, NA items and items
                    // flagged as failed inspection; this path applies no mandatory check.
                    if (sections[qsi_Id].NotApplicable || 
                        !item[Constants.IncompleteProperty].Boolean ||
                        item[Constants.NAProperty].Boolean ||
                        item[Constants.InspectionFailedProperty].Boolean)
                    {
                        continue;
                    }

                    var groupText = string.Empty;
                    var sectionId = item[Constants.Qsi_IdProperty].Long;
                    // Section headers appear once per run: items in sections 5, 5, 7 get the name
                    // of section 5, then empty text, then the name of section 7.
                    if (sectionId != lastSectionId)
                    {
                        groupText = sections[sectionId].SectionName;
                        lastSectionId = sectionId;
                    }

                    yield return (new QuestionCellModel(items.GetDictionary(i), groupText, true));
                }
            }
        }

        /// <summary>
        /// Returns a row for a question that is mandatory, incomplete, applicable and not shown on
        /// the submit view, and null otherwise. LastSectionId persists between calls, so items must
        /// arrive in section order for each header to appear once.
        /// </summary>
        public override QuestionCellModel QuestionItem(DictionaryObject item)
        {
            bool isMandatory = false;

            var qsi_Id = item[Constants.Qsi_IdProperty].Long;

            // A missing files array counts as zero files, so an attachment-required question with
            // no files is mandatory.
            var fileCount = item.GetArray(Constants.FilesProperty)?.Count ?? 0;
            if (item[Constants.RequireAttachmentProperty].Boolean && fileCount <= 0)
            {
                isMandatory = true;
            }

            if (item[Constants.MandatoryProperty].Boolean)
            {
                isMandatory = true;
            }

            // RequiredSTO marks the question mandatory. But when the project is not sent to a
            // manager and the inspector is new or in training, it resets isMandatory to false,
            // which also clears any flag set by the checks above.
            if (item.Contains(Constants.RequiredSTOProperty) &&
                item[Constants.RequiredSTOProperty].Boolean)
            {
                isMandatory = true;

                // Reads UserSession.ProjectItem, which must be set whenever a RequiredSTO question
                // is evaluated.
                if (!UserSession.ProjectItem.SendToManager)
                {
                    if (UserSession.ProjectItem.InspectorCategory == Constants.InspectorNew ||
                       UserSession.ProjectItem.InspectorCategory == Constants.InspectorTraining)
                    {
                        isMandatory = false;
                    }
                }
            }

            if (!isMandatory)
            {
                return null;
            }

            if (item[Constants.ShowOnSubmitViewProperty].Boolean)
            {
                return null;
            }

            if (SectionList[qsi_Id].NotApplicable)
            {
                return null;
            }

            if (item[Constants.NAProperty].Boolean)
            {
                return null;
            }

            if (!item[Constants.IncompleteProperty].Boolean)
            {
                return null;
            }

            /// groupText is initialized to empty string in order to update value only when the section changed
            var groupText = string.Empty;

            var sectionId = item[Constants.Qsi_IdProperty].Long;
            if (sectionId != LastSectionId)
            {
                groupText = SectionList[sectionId].SectionName;
                LastSectionId = sectionId;
            }

            return new QuestionCellModel(item, groupText, true);
        }

    }
}
