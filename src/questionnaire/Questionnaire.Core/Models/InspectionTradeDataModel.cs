/*
 * Row data for one trade item, sortable by trade name.
 */
namespace Questionnaire.Core.Models
{
    public class InspectionTradeDataModel : System.IComparable
    {
        public long Qqii_Id { get; set; }
        public string TradeName { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string Comment { get; set; }

        public long Qsi_Id { get; set; }
        public bool HasImages { get; set; }

        public InspectionTradeDataModel()
        {
        }

        /// <summary>
        /// Orders by TradeName using the culture-aware string comparison. obj must be an
        /// InspectionTradeDataModel and this TradeName must be non-null, or the cast or the call
        /// throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.TradeName.CompareTo(((InspectionTradeDataModel)obj).TradeName);
        }
    }
}
