/*
 * Checks the All Questions list of inspection 101 end to end. Each test appends its own commands
 * to the same navigation script and runs them on a freshly refreshed Phone. It then compares the
 * screen text after chosen commands and reads back the saved question documents.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Questionnaire.Tests
{
    // "All Questions" of the sections menu (QuestionInteractivePage) on inspection 101: #11 heads the Roof section
    // (Gutters installed?), #27 the Interior section. Needs the office stand-in and Azurite.
    public class AllQuestionsTests
    {
        /// <summary>
        /// Opens the menu and sorts by ID, so the first list row is inspection 101, opens it, then
        /// picks All Questions from the inspection's own menu.
        /// </summary>
        static readonly string[] AllQuestions = { "tap hamburgerwhite.png", "tap Sort by ID", "tap MainListView#1", "tap hamburgerblack.png", "tap All Questions" };

        /// <summary>
        /// Then("a") gives the five navigation commands followed by "a", and Then() gives only the
        /// navigation.
        /// </summary>
        static string[] Then(params string[] commands)
        {
            return AllQuestions.Concat(commands).ToArray();
        }

        [Fact]
        public void TappingAQuestionShowsItsAnswerControlAndTheAnswerIsSaved()
        {
            using (var phone = new Phone())
            {
                var output = phone.Refreshed(Then("tap #11/Gutters installed?", "tap #11/Yes", "tap #4/Site superintendent name", "type #4 Jo Brown",
                    "tap #11/Gutters installed?", "tap #7/Permit posted", "tap #7/Permit posted"));

                Assert.Contains("#27 Label: Interior | [ImageButton naunfilled.png] | [ImageButton edit.png]", Phone.Screen(output, "tap All Questions"));
                // The starred [*Yes] marks the picked choice while the answer control is still
                // open.
                Assert.Contains("Label: Gutters installed? | [ImageButton requiredgreen.png] | [ImageButton failedorange.png] | [ImageButton notedefault.png] | [ImageButton cameradefault.png] | [ImageButton cameraflash.png] | [Not answered] | [*Yes] | [No]",
                    Phone.Screen(output, "tap #11/Yes"));
                // The trailing newline makes the match fail if answer buttons still follow on that
                // row, so a second tap must fold the control into a Yes label.
                Assert.Contains("Label: Gutters installed? | Label: Yes | [ImageButton requiredgreen.png] | [ImageButton failedorange.png] | [ImageButton notedefault.png] | [ImageButton cameradefault.png] | [ImageButton cameraflash.png]\n",
                    Phone.Screen(output, "tap #11/Gutters installed?"));
                // A kind with no answer control here (Checkbox) keeps its question when tapped again.
                Assert.Contains("#7 [ImageButton naunfilled.png] | Label: Permit posted", Phone.Screen(output, "tap #7/Permit posted"));
                // Yes is stored as 1.
                Assert.Equal(1, (int)phone.Question(10111)["answer"]);
                Assert.Equal("Jo Brown", (string)phone.Question(10104)["answer"]);
                // Typing the name is expected to clear the incomplete flag.
                Assert.False((bool)phone.Question(10104)["incomplete"]);

                // A second run of only the navigation must still show Yes, so the answer outlives
                // the first run.
                var again = Phone.Screen(phone.Run(Then()), "tap All Questions");
                Assert.Contains("Label: Gutters installed? | Label: Yes | [ImageButton requiredgreen.png]", again);
            }
        }

        [Fact]
        public void TheTimestampDropdownListsTheEarlierTimesAndAppliesThePickedOne()
        {
            using (var phone = new Phone())
            {
                var output = phone.Refreshed(Then("tap #6/Arrival time", "type #6 08:30", "type #6 09:15", "tap #6/dropdown.png", "tap #2"));

                Assert.Contains("== DropdownPage ==", Phone.Screen(output, "tap #6/dropdown.png"));
                // Answers keep a history: the two typed times, then the dropdown's second entry,
                // which is the earlier 08:30.
                Assert.Equal(new[] { "user: 08:30", "user: 09:15", "user: 08:30" }, phone.Question(10106)["answer"].Select(a => (string)a));
            }
        }

        [Fact]
        public void SectionCommandsHideTheSectionSetItNAAndEditItsName()
        {
            using (var phone = new Phone())
            {
                var output = phone.Refreshed(Then("tap #27/Interior", "tap #11/naunfilled.png", "tap #27/edit.png", "type Interior North", "tap Save"));

                // Tapping the Interior header hides its grid question.
                Assert.DoesNotContain("Room checklist", Phone.Screen(output, "tap #27/Interior"));
                Assert.Contains("#11 Label: Roof Main | [ImageButton nafilled.png] | [ImageButton edit.png]", Phone.Screen(output, "tap #11/naunfilled.png"));
                Assert.DoesNotContain("Gutters installed?", Phone.Screen(output, "tap #11/naunfilled.png"));
                Assert.Contains("== Section Editing ==", Phone.Screen(output, "tap #27/edit.png"));
                Assert.Contains("#27 Label: Interior North", Phone.Screen(output, "tap Save"));
                // Roof (1002) is saved as NA, and renaming Interior (1003) to Interior North
                // stores only the suffix North.
                var sections = phone.Doc("qqi_101")["sections"];
                Assert.True((bool)sections.First(s => (long)s["qsi_Id"] == 1002)["na"]);
                Assert.Equal("North", (string)sections.First(s => (long)s["qsi_Id"] == 1003)["sectionSuffix"]);
            }
        }
    }
}
