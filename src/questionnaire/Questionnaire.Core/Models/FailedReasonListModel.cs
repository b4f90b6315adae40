/*
 * Loads the predefined failed reasons for one question. It runs the query from a BaseQuery and, in
 * each result's "questions" array, finds the entry whose qq_Id matches. That entry's
 * "failedReasonList" is passed through the query's EnumerateItems and published through
 * PredefinedFailedReasonChanged, so handlers should be attached before fetching. The returned task
 * completes after the first listener callback, and that callback then removes itself, so only one
 * batch of results is handled.
 */
#nullable enable
using System;
using System.Threading.Tasks;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models {

    public sealed class FailedReasonListModel<TQueryModel> : BaseModel<CouchbaseContext>, IDisposable {
        private IQuery _query;
        private ListenerToken _cancelToken;

        public CouchbaseContext UserSession {
            get {
                return _param;
            }
        }

        public event EventHandler<CollectionEventArgs<TQueryModel>> PredefinedFailedReasonChanged;

        public FailedReasonListModel(CouchbaseContext session) : base(session) { }

        public Task FetchPredefinedFailedReasonAsync(BaseQuery<TQueryModel> query, long qq_Id) {
            var tcs = new TaskCompletionSource<bool>();
            _query = query.GetQuery();
            var result = tcs.Task;

            // Adding the change listener is what runs the query. The lambda captures query, qq_Id
            // and tcs, so one call handles one question.
            _cancelToken = _query.AddChangeListener((sender, args) => {
                foreach(var result in args.Results) {
                    var questionsArr = result.GetArray("questions");
                    DictionaryObject foundQuestion = null;
                    // The loop stops on the first entry whose qq_Id matches. If none matches,
                    // foundQuestion keeps the last entry examined. If the array is empty,
                    // foundQuestion stays null.
                    for(int i = 0; i < questionsArr.Count; i++) {
                        foundQuestion = questionsArr.GetDictionary(i);
                        var currentId = foundQuestion["qq_Id"].Long;
                        if(currentId == qq_Id){
                            break;
                        }
                    }
                    var failedReasonsArr = foundQuestion.GetArray("failedReasonList");
                    var eventArgs = new CollectionEventArgs<TQueryModel>(query.EnumerateItems(failedReasonsArr));
                    PredefinedFailedReasonChanged?.Invoke(this, eventArgs);
                }

                // Swapping tcs to null means SetResult runs at most once, even if the callback
                // fires again before it is removed.
                var taskSource = System.Threading.Interlocked.Exchange(ref tcs, null);
                taskSource?.SetResult(true);

                // Removing the listener after the first batch keeps later database changes from
                // raising the event again.
                _query.RemoveChangeListener(_cancelToken);
            });

            return result;
        }

        public void Dispose() {
            _query = null;
            PredefinedFailedReasonChanged = null;
        }
    }
}
