/*
 * Model that only keeps the Couchbase session given to BaseModel and exposes it as UserSession.
 * Dispose releases nothing.
 */
using System;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    public sealed class DateTimePickerModel : BaseModel<CouchbaseContext>, IDisposable
    {
        public CouchbaseContext UserSession { get { return _param; } }

        public DateTimePickerModel(CouchbaseContext session) : base(session) { }

        public void Dispose() { }
    }
}
