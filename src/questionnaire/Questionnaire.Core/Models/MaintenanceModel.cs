/*
 * Holds a CouchbaseContext session, exposed read-only as UserSession, with no other state; Dispose
 * has nothing to release.
 */
using System;

namespace Questionnaire.Core.Models
{
    public sealed class MaintenanceModel : BaseModel<CouchbaseContext>, IDisposable
    {
        public CouchbaseContext UserSession
        {
            get { return _param; }
        }
        public MaintenanceModel(CouchbaseContext session) : base(session) { }
        public void Dispose() { }
        
    }
}
