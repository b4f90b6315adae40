/*
 * Loads the option list of a multi-select question from Couchbase Lite. FetchDisplayListAsync runs
 * the query from a BaseQuery through a change listener. It takes the named array either from the
 * matching question inside the document or from the document itself, then raises
 * DisplayListChanged with the items built by EnumerateItems. The returned task completes after the
 * first listener callback, which also removes the listener, so each call yields one snapshot.
 * MultiSelectQuery selects the questionnaire document for a qqi_Id and builds one model per string
 * item.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    public sealed class MultiSelectModel<TQueryModel>: BaseModel<CouchbaseContext>, System.IDisposable
    {
		IQuery _query;
		ListenerToken _cancelToken;

		public CouchbaseContext UserSession { get { return _param; } }

		public event System.EventHandler<CollectionEventArgs<TQueryModel>> DisplayListChanged;

		public MultiSelectModel(CouchbaseContext session) : base(session) { }

		public Task FetchDisplayListAsync(BaseQuery<TQueryModel> query,
		long qq_Id, string arrayName)
        {
            var tcs = new TaskCompletionSource<bool>();
			_query = query.GetQuery();
	var retval = tcs.Task;
            // Adding the listener makes Couchbase Lite run the query and call back with the
            // results. The token is kept so the callback can unregister itself.
            _cancelToken = _query.AddChangeListener(null, (sender, args) =>
            {
                ArrayObject items = null;
                foreach (var itr in args.Results)
                {
					// A positive qq_Id means the array sits on one entry of the document's
					// questions array. Zero or a negative value reads the array from the document
					// root.
					if (qq_Id > 0)
			   		{
                		var questions = itr.GetArray("questions");
                		DictionaryObject question = null;
                		// If no question has the given qq_Id, the loop ends on the last entry, and
                		// that entry's array is read.
                		for (var i = 0; i < questions.Count; i++)
                		{
                    		question = questions.GetDictionary(i);
                    		if (question["qq_Id"].Long == qq_Id)
                    		{
                        		break;
                    		}
                		}

						items = question.GetArray(arrayName);
			   		}
			   		else
					{
						items = itr.GetArray(arrayName);
					}

                    // One event is raised per result row. With no rows no event is raised, but the
                    // task still completes.
                    var listArgs = new CollectionEventArgs<TQueryModel>(query.EnumerateItems(items));
                    DisplayListChanged?.Invoke(this, listArgs);
                }

                // Exchange lets completion happen once. A repeated callback finds null and skips
                // SetResult.
                var result = Interlocked.Exchange(ref tcs, null);
			result?.SetResult(true);
                _query.RemoveChangeListener(_cancelToken);
            });
            return retval;
        }
        public void Dispose() { }
    }

	public class MultiSelectQuery<TModel>: BaseQuery<TModel>
	{
		public MultiSelectQuery(CouchbaseContext userSession, long qqi_Id)
		: base(userSession, qqi_Id, "")
		{
		}

		public override IQuery GetQuery()
		{
			// Matches documents whose type is the questionnaire type and whose qqi_Id equals the
			// id given to the constructor, returning the QuestionResult columns.
			return Couchbase.Lite.Query.QueryBuilder.Select(Constants.QuestionResult)
            .From(DataSource.Database(UserSession.DocDatabase))
			.Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.QuestionnaireType))
			.And(Constants.Qqi_IdProperty.EqualTo(Expression.Long(Qqi_Id))));
		}

		public override System.Collections.Generic.IEnumerable<TModel> EnumerateItems(IArray items)
        {
            if (items != null)
            {
                for (int i = 0; i < items.Count; ++i)
                {
					var item = items[i].String;
                    // TModel needs a constructor taking (string, bool, string), and the bool is
                    // true only for index 0. With MultiSelectCellModel as TModel, the first item
                    // becomes the "other" option with empty text and a disabled switch. A null
                    // array yields nothing.
                    yield return (TModel)System.Activator.CreateInstance(typeof(TModel), item, i == 0, string.Empty);
                }
            }
        }
	}
}
