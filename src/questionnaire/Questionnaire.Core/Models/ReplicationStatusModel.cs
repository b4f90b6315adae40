/*
 * Wrapper that exposes the base class's _param as a CouchbaseContext named UserSession; its
 * Dispose has no body.
 */
using System;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    
    public class ReplicationStatusModel : BaseModel<CouchbaseContext>, IDisposable
    {
        public CouchbaseContext UserSession
        {
            get { return _param; }
        }

        public ReplicationStatusModel(CouchbaseContext session) :
            base(session)
        {
        }

        public void Dispose()
        {
            
        }
    }
}
