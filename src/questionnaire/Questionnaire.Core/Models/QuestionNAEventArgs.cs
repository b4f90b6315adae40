/*
 * Event data pairing a Qqii_Id with an IsNA flag, both set once in the constructor and read-only
 * afterwards.
 */
using System;

namespace Questionnaire.Core.Models
{
    public sealed class QuestionNAEventArgs : EventArgs
    {
        public long Qqii_Id { get; }
        public bool IsNA { get; }

        public QuestionNAEventArgs(long qqii_Id, bool isNA)
        {
            Qqii_Id = qqii_Id;
            IsNA = isNA;
        }
    }
}
