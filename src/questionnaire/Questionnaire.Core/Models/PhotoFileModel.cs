/*
 * Defines GridModel, which only wraps a CouchbaseContext session exposed read-only as UserSession;
 * it keeps no other state, and its Dispose releases nothing.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;

using File = System.IO.File;
using Path = System.IO.Path;
using Questionnaire.Core.Util;
using System.Net.Http;
using Couchbase.Lite;

namespace Questionnaire.Core.Models
{
    public sealed class GridModel : BaseModel<CouchbaseContext>, IDisposable
    {
        public CouchbaseContext UserSession
        {
            get { return _param; }
        }
        
        public GridModel(CouchbaseContext session) : base(session) { }
        public void Dispose() { }
        
    }
}
