/*
 * Wrapper exposing the base class's _param as a CouchbaseContext named UserSession; Dispose is
 * empty.
 */
using System;

using Couchbase.Lite;

using Questionnaire.Core.Util;
using Questionnaire.Core.Helper;

namespace Questionnaire.Core.Models
{
    public sealed class PdfModel : BaseModel<CouchbaseContext>, IDisposable
    {
        public CouchbaseContext UserSession
        {
            get { return _param; }
        }

        public PdfModel(CouchbaseContext session) :
            base(session)
        {
        } 

        public void Dispose()
        {

        }

    }
}
