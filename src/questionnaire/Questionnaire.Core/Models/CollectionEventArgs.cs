/*
 * Carries a sequence of items as event data; the sequence reference is stored as given, without
 * copying or null checks.
 */
using System;
using System.Collections.Generic;

namespace Questionnaire.Core.Models
{
    public sealed class CollectionEventArgs<TModel> : EventArgs
    {
        public IEnumerable<TModel> Items { get; }

        public CollectionEventArgs(IEnumerable<TModel> items)
        {
            Items = items;
        }
    }
}
