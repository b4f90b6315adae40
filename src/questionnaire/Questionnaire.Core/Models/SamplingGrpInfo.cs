/*
 * Plain data holder for a sampling group's id, name and text, plus a test lot key.
 */
namespace Questionnaire.Core.Models
{
    public class SamplingGrpInfo
    {
        public int SamplingGrpId { get; set; }
        public long TestLotIKey { get; set; }
        public string SamplingGrpName { get; set; }
        public string SamplingGrp { set; get; }
    }
}
