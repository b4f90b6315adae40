/*
 * Passes the session to BaseModel and exposes BaseModel's _param as UserSession; Dispose has
 * nothing to release.
 */
using System;

namespace Questionnaire.Core.Models
{
    public sealed class ImageModel : BaseModel<CouchbaseContext>, IDisposable
    {
        public CouchbaseContext UserSession
        {
            get { return _param; }
        }

        public ImageModel(CouchbaseContext session) : base(session) { }

        public void Dispose() { }
    }
}
