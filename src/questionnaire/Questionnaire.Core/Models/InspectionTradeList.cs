/*
 * A List with no added members; its type parameter merely shares a class's name.
 */
using System.Collections.Generic;

namespace Questionnaire.Core.Models
{
    public class InspectionTradeList<InspectionTradeDataModel> : List<InspectionTradeDataModel>
    {
        public InspectionTradeList() { }
    }
}
