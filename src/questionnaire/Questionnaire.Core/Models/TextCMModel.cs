/*
 * Model that only keeps the Couchbase session given to BaseModel, exposes it as UserSession, and
 * releases nothing on Dispose.
 */
using System;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    public class TextCMModel : BaseModel<CouchbaseContext>, IDisposable
    {
        public CouchbaseContext UserSession { get { return _param; } }

        public TextCMModel(CouchbaseContext session) : base(session) { }

        public void Dispose() { }
    }
}
