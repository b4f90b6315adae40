/*
 * An empty class with no state, only a parameterless constructor.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Questionnaire.Core.Helper;
using Questionnaire.Core.Util;

namespace Questionnaire.Core.Models
{
    public class PoppupMenu
    {
        public PoppupMenu()
        {
        }
    }
}
