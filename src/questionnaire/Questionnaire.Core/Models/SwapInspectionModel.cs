/*
 * Runs a swap-inspection query and returns its rows as cell models, leaving out those already
 * reviewed or received.
 */
using Couchbase.Lite.Query;
using Questionnaire.Core.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using static Questionnaire.Core.Util.Constants;

namespace Questionnaire.Core.Models
{
    public sealed class SwapInspectionsModel<TQueryModel> : BaseModel<CouchbaseContext>, IDisposable
    {
        IQuery _query;
        Couchbase.Lite.ListenerToken _cancelToken;
        public CouchbaseContext UserSession
        {
            get { return _param; }
        }

        public SwapInspectionsModel(CouchbaseContext session) : base(session) { }
        
        /// <summary>
        /// Executes the query at once and materializes all rows; each Result is passed to the cell
        /// model constructor as its dictionary source.
        /// </summary>
        public List<SwapInspectionsCellModel> GetInspectionList(BaseQuery<TQueryModel> query)
        {
            var inspectionList = new List<SwapInspectionsCellModel>();
            var results = query.GetQuery().Execute().ToList();

            foreach (Result item in results)
            {
                var newItem = new SwapInspectionsCellModel(item);

                // Status is compared with the Reviewed and Received constants; every other status,
                // including empty, is kept.
                if (newItem.Status != Reviewed && newItem.Status != Received)
                {
                    inspectionList.Add(newItem);
                }
            }

            return inspectionList;
        }

        /// <summary>
        /// Drops the query reference; nothing else is released.
        /// </summary>
        public void Dispose()
        {
            _query = null;
        }
    }
}
