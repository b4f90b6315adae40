/*
 * Selects one inspection's questionnaire documents and turns their questions into
 * QuestionCellModels, keeping only those IsFound accepts; FailedQuestionQuery overrides IsFound
 * with its own test. A section name goes only to the first question of each run sharing a qsi_Id,
 * so a header appears where the section changes. Names come from SectionList, read once in the
 * constructor, with the question's own sectionName as the fallback.
 */
using System.Collections.Generic;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    // Questions whose text contains the search text; the text "TooManyImages" asks for the questions with more
    // than Constants.MaxImagesPerQuestion files instead (as SearchViewModel lists them).
    public class SearchQuestionQuery : BaseQuery<QuestionCellModel>
    {
        private const string TooManyImages = "TooManyImages";

        private string SearchText { get; }

        public SearchQuestionQuery(CouchbaseContext userSession, long qqi_Id, string searchText) : this(userSession, qqi_Id, searchText, "")
        {
        }

        protected SearchQuestionQuery(CouchbaseContext userSession, long qqi_Id, string searchText, string sortedBy) : base(userSession, qqi_Id, sortedBy)
        {
            // A null search text becomes "", which every question text contains, so every question
            // is listed.
            SearchText = searchText ?? "";
            SectionList = Helpers.GetSections(UserSession.DocDatabase, Qqi_Id);
        }

        public override IQuery GetQuery()
        {
            return QueryBuilder.Select(Constants.QuestionResult)
                .From(DataSource.Database(UserSession.DocDatabase))
                .Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
                .And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(Qqi_Id))));
        }

        /// <summary>
        /// LastSectionId persists across calls, so questions must come in document order for
        /// headers to land right. A question rejected by IsFound leaves it unchanged.
        /// </summary>
        public override QuestionCellModel QuestionItem(DictionaryObject item)
        {
            if (!IsFound(item))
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
            // This local id restarts at 0 on each enumeration, independent of LastSectionId. With
            // qsi_Id 5, 5, 7, the first and third questions get names and the second gets "".
            var lastSectionId = 0L;
            if (items != null)
            {
                for (var i = 0; i < items.Count; i++)
                {
                    var item = items.GetDictionary(i);
                    if (!IsFound(item))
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

        protected virtual bool IsFound(DictionaryObject item)
        {
            if (SearchText == TooManyImages)
            {
                // A question with no files array counts as zero files, and only counts strictly
                // above the limit match.
                return (item.GetArray(Constants.FilesProperty)?.Count ?? 0) > Constants.MaxImagesPerQuestion;
            }

            // Contains is ordinal and case-sensitive, so "Roof" does not find "roof". A question
            // with no text is compared as "".
            return (item["question"].String ?? "").Contains(SearchText);
        }

        private string GetSectionName(DictionaryObject item)
        {
            return SectionList.TryGetValue(item["qsi_Id"].Long, out var section) ? section.SectionName : item["sectionName"].String;
        }
    }
}
