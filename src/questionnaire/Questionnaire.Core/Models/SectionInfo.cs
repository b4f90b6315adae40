namespace Questionnaire.Core.Models
{
    // One entry of an inspection's sections[] as the question queries need it (Helpers.GetSections).
    public class SectionInfo
    {
        public string SectionName { get; set; }
        public string SectionSuffix { get; set; }
        public string SectionCategory { get; set; }
        public bool NotApplicable { get; set; }
        public bool IsVisible { get; set; }
    }
}
