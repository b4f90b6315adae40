/*
 * Thin wrapper that exposes the base class's _param as a CouchbaseContext named UserSession; its
 * Dispose does nothing.
 */
using System;

using Couchbase.Lite;
using Couchbase.Lite.Query;

using Questionnaire.Core.Util;
using Questionnaire.Core.Helper;

namespace Questionnaire.Core.Models
{
    public sealed class FlipImageModel : BaseModel<CouchbaseContext>, IDisposable
    {
        public CouchbaseContext UserSession
        {
            get { return _param; }
        }

        public FlipImageModel(CouchbaseContext session) :
            base(session)
        {
        } 

        public void Dispose()
        {
        }
    }
}
