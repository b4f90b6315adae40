/*
 * Three read-only event-data types, each keyed by a Qqii_Id and carrying one value set in its
 * constructor: a string, a nullable float, and another string. None of them validates or copies
 * its arguments.
 */
using System;

namespace Questionnaire.Core.Models
{
    public sealed class QuestionValueEventArgs : EventArgs
    {
        public long Qqii_Id { get; }
        public string Value { get; }

        public QuestionValueEventArgs(long qqii_Id, string value)
        {
            Qqii_Id = qqii_Id;
            Value = value;
        }
    }

    public sealed class FormulaQuestionEventArgs : EventArgs
    {
        public long Qqii_Id { get; }
        /// <summary>
        /// Nullable, so handlers must cope with a null result as well as a number.
        /// </summary>
        public float? Value { get; }

        public FormulaQuestionEventArgs(long qqii_Id, float? value)
        {
            Qqii_Id = qqii_Id;
            Value = value;
        }
    }

    public sealed class DynamicExpressionQuestionEventArgs : EventArgs
    {
        public long Qqii_Id { get; }
        public string Value { get; }

        public DynamicExpressionQuestionEventArgs(long qqii_Id, string value)
        {
            Qqii_Id = qqii_Id;
            Value = value;
        }
    }

}
