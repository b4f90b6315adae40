using System;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Models;

namespace Questionnaire.Core.ViewModels
{
    // Signing: the inspector's own profile signature or an inspection's signature, handed on through Saving.
    public sealed class InspectionSignatureViewModel : BaseViewModel<InspectionSignatureModel, CouchbaseContext>
    {
        public event EventHandler<EventArgs<byte[]>> Saving;

        public string DocId { get; }

        public bool IsInspectorProfile { get; }

        public InspectionSignatureViewModel(CouchbaseContext session, string docId, bool isInspectorProfile)
            : base(session)
        {
            DocId = docId;
            IsInspectorProfile = isInspectorProfile;
        }

        // The signature page signed: the caller stores the JPEG (the inspector's profile, the inspection or an answer).
        public void Save(byte[] jpeg)
        {
            Saving?.Invoke(this, new EventArgs<byte[]>(jpeg));
            RequestBack();
        }
    }
}
