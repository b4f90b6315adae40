/*
 * Loads a dropdown's options from a live query. FetchDisplayListAsync attaches a change listener
 * and turns the first delivered result set into TQueryModel items through the query's
 * EnumerateItems. It raises DisplayListChanged once per matching row, then completes the returned
 * task and detaches the listener.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Util;
using Questionnaire.Core.Helper;

namespace Questionnaire.Core.Models
{
    public sealed class DropdownModel<TQueryModel> : BaseModel<CouchbaseContext>, IDisposable
    {
        public CouchbaseContext UserSession
        {
            get { return _param; }
        }

        private IQuery _query;
        private ListenerToken _cancelToken;

        public event EventHandler<CollectionEventArgs<TQueryModel>> DisplayListChanged;
    
        public DropdownModel(CouchbaseContext session) :
            base(session)
        {
        }

        /// <summary>
        /// The returned task completes when the listener first fires, not when this method returns.
        /// </summary>
        public Task FetchDisplayListAsync(BaseQuery<TQueryModel> query, long qq_Id, string arrayName)
        {
            var tcs = new TaskCompletionSource<bool>();

            _query = query.GetQuery();

            var result = tcs.Task;

            _cancelToken = _query.AddChangeListener(null, (sender, args) =>
                {
                    ArrayObject array = null;
                    foreach (var questionnaire in args.Results)
                    {
                        // A positive qq_Id reads arrayName from the question with that qq_Id
                        // inside the questionnaire's questions array, and rows lacking that
                        // question are skipped. Otherwise arrayName is read from the questionnaire
                        // itself.
                        if (qq_Id > 0)
                        {
                            var questions = questionnaire.GetArray(Constants.QuestionsProperty);

                            DictionaryObject question = null;
                            for (int i = 0; i < questions.Count; i++)
                            {
                                var candidate = questions.GetDictionary(i);
                                if (candidate[Constants.QQ_IdProperty].Long == qq_Id)
                                {
                                    question = candidate;
                                    break;
                                }
                            }

                            if (question == null)
                            {
                                continue;
                            }

                            array = question.GetArray(arrayName);
                        }
                        else
                        {
                            array = questionnaire.GetArray(arrayName);
                        }

                        var evt = new CollectionEventArgs<TQueryModel>(query.EnumerateItems(array));
                        DisplayListChanged?.Invoke(this, evt);
                    }

                    // Interlocked.Exchange hands the completion source to only one caller, so
                    // SetResult runs once even if the listener fires again before it is removed.
                    var toResolve = Interlocked.Exchange(ref tcs, null);
                    toResolve?.SetResult(true);
                    _query.RemoveChangeListener(_cancelToken);
                });

            return result;
        }

        public void Dispose()
        {
        }

    }
}
