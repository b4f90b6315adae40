/*
 * Result of a mandatory-question check: a completion flag plus a list of failed questions that
 * starts empty rather than null.
 */
namespace Questionnaire.Core.Models
{
    public class QuestionsInquiry
    {
        public bool ManadatoryQuestionsCompleted { get; set; }
        public System.Collections.Generic.List<string> FailedQuestions { get; set; } = new System.Collections.Generic.List<string>();
    }
}
