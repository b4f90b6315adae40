/*
 * Runs the query from a BaseQuery through a change listener. For each result it finds the question
 * whose qq_Id matches and raises PredefinedCommentChanged with the items EnumerateItems builds
 * from that question's predefinedCommentList. The returned task completes after the first
 * notification, at which point the listener also removes itself.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Couchbase.Lite;
using Couchbase.Lite.Query;

namespace Questionnaire.Core.Models
{
    public sealed class LookupCommentModel<TQueryModel> : BaseModel<CouchbaseContext>, IDisposable
    {
        private IQuery _query;
        private ListenerToken _cancelToken;

        public CouchbaseContext UserSession
        {
            get { return _param; }
        }

        public event EventHandler<CollectionEventArgs<TQueryModel>> PredefinedCommentChanged;

        public LookupCommentModel(CouchbaseContext session) : base(session) { }

        // Reads the question's predefinedCommentList once and hands its items to PredefinedCommentChanged.
        public Task FetchPredefinedCommentAsync(BaseQuery<TQueryModel> query, long qq_Id)
        {
            var tcs = new TaskCompletionSource<bool>();
            var task = tcs.Task;
            _query = query.GetQuery();

            _cancelToken = _query.AddChangeListener((sender, args) =>
            {
                foreach (var result in args.Results)
                {
                    var questions = result.GetArray("questions");
                    DictionaryObject foundQuestion = null;
                    for (int i = 0; questions != null && i < questions.Count; i++)
                    {
                        if (questions.GetDictionary(i)["qq_Id"].Long == qq_Id)
                        {
                            foundQuestion = questions.GetDictionary(i);
                            break;
                        }
                    }

                    // When no question matches, the event still fires, with the items built from a
                    // null array; LookupCommentQuery makes those empty.
                    var comments = foundQuestion?.GetArray("predefinedCommentList");
                    PredefinedCommentChanged?.Invoke(this, new CollectionEventArgs<TQueryModel>(query.EnumerateItems(comments)));
                }

                // Exchange sets tcs to null as it completes it, so a later callback cannot call
                // SetResult a second time, which would throw. Removing the listener then limits
                // one fetch to one read.
                Interlocked.Exchange(ref tcs, null)?.SetResult(true);
                _query?.RemoveChangeListener(_cancelToken);
            });

            return task;
        }

        public void Dispose()
        {
            // With the handlers cleared, a callback that is still pending reaches no subscriber.
            _query = null;
            PredefinedCommentChanged = null;
        }
    }
}
