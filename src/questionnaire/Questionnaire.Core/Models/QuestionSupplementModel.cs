/*
 * Looks up a question's predefined comments or failed reasons. Each fetch runs the given query
 * once, synchronously, and finds the question by qq_Id in the first result's questions array. The
 * named array is then passed to the query's EnumerateItems. Dispose clears the query field and
 * both events.
 */
using System;
using System.Collections.Generic;

using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Util;
using Questionnaire.Core.Helper;

namespace Questionnaire.Core.Models
{
    public sealed class QuestionSupplementModel : BaseModel<CouchbaseContext>, IDisposable
    {
        public CouchbaseContext UserSession
        {
            get { return _param; }
        }

        private IQuery _query;
        private ListenerToken _cancelToken;

        public event EventHandler<CollectionEventArgs<LookupCommentCellModel>> PredefinedCommentChanged;
        public event EventHandler<CollectionEventArgs<FailedReasonListCellModel>> PredefinedFailedReasonChanged;

        public QuestionSupplementModel(CouchbaseContext session) :
            base(session)
        {
        }

        /// <summary>
        /// Only the first result row is examined, since both outcomes of the loop body return. An
        /// empty result, or no question with that qq_Id in the first row, gives an empty list.
        /// </summary>
        public IEnumerable<LookupCommentCellModel> FetchPredefinedCommentAsync(BaseQuery<LookupCommentCellModel> query, long qq_Id)
        {
            var sections = query.GetQuery().Execute().AllResults();
            foreach (var result in sections)
            {
                var lookupQuestions = result.GetArray("questions");

                DictionaryObject question = null;
                for (int i = 0; i < lookupQuestions.Count; i++)
                {
                    var candidate = lookupQuestions.GetDictionary(i);
                    if (candidate["qq_Id"].Long == qq_Id)
                    {
                        question = candidate;
                        break;
                    }
                }

                if (question == null)
                {
                    return new List<LookupCommentCellModel>();
                }

                var array = question.GetArray("predefinedCommentList");
                // Whatever EnumerateItems returns is passed straight back, so a lazy enumerator
                // does its work only when the caller iterates.
                return query.EnumerateItems(array);
            }

            return new List<LookupCommentCellModel>();
        }

        /// <summary>
        /// Same lookup as FetchPredefinedCommentAsync, reading failedReasonList instead of
        /// predefinedCommentList.
        /// </summary>
        public IEnumerable<FailedReasonListCellModel> FetchPredefinedFailedReasonAsync(BaseQuery<FailedReasonListCellModel> query, long qq_Id)
        {
            var sections = query.GetQuery().Execute().AllResults();
            foreach (var result in sections)
            {
                var lookupQuestions = result.GetArray("questions");

                DictionaryObject question = null;
                for (int i = 0; i < lookupQuestions.Count; i++)
                {
                    var candidate = lookupQuestions.GetDictionary(i);
                    if (candidate["qq_Id"].Long == qq_Id)
                    {
                        question = candidate;
                        break;
                    }
                }

                if (question == null)
                {
                    return new List<FailedReasonListCellModel>();
                }

                var array = question.GetArray("failedReasonList");
                return query.EnumerateItems(array);
            }

            return new List<FailedReasonListCellModel>();
        }

        public void Dispose()
        {
            _query = null;
            PredefinedCommentChanged = null;
            PredefinedFailedReasonChanged = null;
        }
    }
}
