/*
 * Passes a CouchbaseContext to BaseModel and returns the base's _param as UserSession; Dispose has
 * nothing to release.
 */
using System;

namespace Questionnaire.Core.Models
{
    public sealed class SectionUpdateModel : BaseModel<CouchbaseContext>, IDisposable
    {
        public CouchbaseContext UserSession
        {
            get { return _param; }
        }

        public SectionUpdateModel(CouchbaseContext session) : base(session) { }

        public void Dispose() { }
    }
}
