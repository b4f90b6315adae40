/*
 * Carries one value of any type as event data; the implicit conversion lets a raiser pass the bare
 * value.
 */
using System;

namespace Questionnaire.Core.Helper
{
    public sealed class EventArgs<T> : EventArgs
    {
        public T Value { get; }

        public EventArgs(T value)
        {
            Value = value;
        }

        public static implicit operator EventArgs<T>(T value)
        {
            return new EventArgs<T>(value);
        }
    }
}
