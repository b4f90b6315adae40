/*
 * Reads the inspector list from Couchbase Lite. TransferInspectionQuery selects documents of the
 * inspector type. GetInspectorList runs that query once, walks each result's inspectors array and
 * builds a TransferInspectionCellModel from every dictionary in it. EnumerateItems offers the same
 * per-dictionary construction for a generic TModel.
 */
using System.Collections.Generic;
using System.Linq;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    public sealed class TransferInspectionModel<TQueryModel>: BaseModel<CouchbaseContext>, System.IDisposable
    {
		IQuery _query;
		ListenerToken _cancelToken;

		public CouchbaseContext UserSession { get { return _param; } }

		public TransferInspectionModel(CouchbaseContext session) : base(session) { }

		public List<TransferInspectionCellModel> GetInspectorList(BaseQuery<TQueryModel> query)
        {
            List<TransferInspectionCellModel> retval = new List<TransferInspectionCellModel>();

			// The query runs synchronously and all rows are loaded first. Inspectors from every
			// matching document are appended into one list, in result order.
			var results = query.GetQuery().Execute().ToList();
            foreach (var itr in results)
            {
                var inspectors = itr.GetArray("inspectors");
				for (var i = 0; i < inspectors.Count; i++)
                {
					var inspector = inspectors[i].Dictionary;
					var newData = (TransferInspectionCellModel)System.Activator.CreateInstance(typeof(TransferInspectionCellModel), inspector);
                    retval.Add(newData);
                }
            }

			return retval;
        }
        public void Dispose() => _query = null;
    }

    public class TransferInspectionQuery<TModel>: BaseQuery<TModel>
	{
		public TransferInspectionQuery(CouchbaseContext userSession, long qqi_Id)
		: base(userSession, qqi_Id, "")
		{
		}

		public override IQuery GetQuery()
		{
			return QueryBuilder.Select(Constants.InspectorsResult)
			.From(DataSource.Database(UserSession.DocDatabase))
			.Where(Constants.TypeProperty.EqualTo(Expression.String(Constants.InspectorType)));
		}

		public override System.Collections.Generic.IEnumerable<TModel> EnumerateItems(IArray items)
        {
            if (items != null)
            {
                for (int i = 0; i < items.Count; ++i)
                {
                    // TModel needs a constructor that takes one dictionary, as
                    // TransferInspectionCellModel has. A null array yields an empty sequence.
                    yield return (TModel)System.Activator.CreateInstance(typeof(TModel), items[i].Dictionary);
                }
            }
        }
    }
}
