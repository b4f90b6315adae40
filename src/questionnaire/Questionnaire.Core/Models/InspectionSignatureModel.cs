using System;

using Couchbase.Lite;

namespace Questionnaire.Core.Models
{
    /// <summary>
    /// Represents the signature view model.
    /// </summary>
    public sealed class InspectionSignatureModel : BaseModel<CouchbaseContext>, IDisposable
    {
        /// <summary>
        /// Exposes the session kept by the base model. Nothing else is held, so Dispose has nothing
        /// to release.
        /// </summary>
        public CouchbaseContext UserSession { get => _param; }
        /// <summary>
        /// Initializes a new instance of the <see cref="InspectionSignatureModel"/> class.
        /// </summary>
        /// <param name="session">Session.</param>
        public InspectionSignatureModel(CouchbaseContext session) : base(session) { }

        #region IDisposable implementation
        /// <summary>
        /// Dispose()
        /// </summary>
        public void Dispose() {}
        #endregion
    }
}
