/*
 * Checks the pages that questions of inspection 101 open to pick an answer: dropdown,
 * multi-select, date and time, search, failed reasons and predefined comments. Each test runs a
 * script that starts with Phone.Then101 in a refreshed session, then reads the stored question by
 * its qqii_Id through Phone.Question. Several tests run a second script in a new process over the
 * same data directory, to see the saved answer shown again when the page is reopened.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Questionnaire.Tests
{
    // The pages a question opens to pick its answer (inspection 101: section 1 General, 2 Roof).
    // Needs the office stand-in and Azurite.
    public class PickerTests
    {
        [Fact]
        public void DropdownPicksAndOtherTakesTypedTextAndBothAreThereAfterARestart()
        {
            using (var phone = new Phone())
            {
                // In section 2, #2 is Roof material (10112) and #3 is Underlayment (10113). Typing
                // in the Editor before tapping #1 gives the Other choice its text.
                var output = phone.Refreshed(Phone.Then101("tap #2", "tap #2/dropdown.png", "tap #2", "tap #3/dropdown.png", "type Editor Cedar boards", "tap #1"));

                Assert.Contains("#2 Label: Metal", Phone.Screen(output, "tap #2/dropdown.png"));
                // Picking Metal stores 2. Other stores 0, with the typed text kept in
                // otherOptionText.
                Assert.Equal(2, (int)phone.Question(10112)["answer"]);
                Assert.False((bool)phone.Question(10112)["incomplete"]);
                Assert.Equal(0, (int)phone.Question(10113)["answer"]);
                Assert.Equal("Cedar boards", (string)phone.Question(10113)["otherOptionText"]);

                // Reopening in a new process shows both saved answers as entry text: Metal, and
                // the Other text.
                var again = Phone.Screen(phone.Run(Phone.Then101("tap #2")), "tap #2");
                Assert.Contains("Roof material | [requiredgreen.png] | [] | [notedefault.png] | [cameradefault.png] | Entry : Metal", again);
                Assert.Contains("Underlayment | [requiredgreen.png] | [] | [notedefault.png] | [cameradefault.png] | Entry : Cedar boards", again);
            }
        }

        [Fact]
        public void DropdownOtherWithoutTextIsRefusedAndLeavingWithoutAChoiceKeepsTheAnswer()
        {
            using (var phone = new Phone())
            {
                // The script leaves both dropdowns without a valid choice: first Other with no
                // text, then the Roof material dropdown closed with back.
                var output = phone.Refreshed(Phone.Then101("tap #2", "tap #3/dropdown.png", "tap #1", "back", "tap #2/dropdown.png", "back"));

                Assert.Contains("ALERT: Error: You must enter other text before selecting other option.", Phone.Screen(output, "tap #1"));
                Assert.Contains("== DropdownPage ==", Phone.Screen(output, "tap #1"));
                // back appears twice and Screen takes the last, which is the return from the
                // second dropdown.
                Assert.Contains("== QuestionPage ==", Phone.Screen(output, "back"));
                // -1 is the unanswered value; both questions stay at it, and 10112 stays
                // incomplete.
                Assert.Equal(-1, (int)phone.Question(10113)["answer"]);
                Assert.Equal(-1, (int)phone.Question(10112)["answer"]);
                Assert.True((bool)phone.Question(10112)["incomplete"]);
            }
        }

        [Fact]
        public void MultiSelectSavesEveryPickedChoice()
        {
            using (var phone = new Phone())
            {
                var output = phone.Refreshed(Phone.Then101("tap #2", "tap #4/dropdown.png", "tap #1/switch", "tap #2/switch", "tap #3/switch", "tap Back"));

                // Row #1 is disabled, so its tap changes nothing and only #2 and #3 end up picked.
                Assert.Contains("?? [ ] is disabled", Phone.Screen(output, "tap #1/switch"));
                Assert.Contains("#3 Label: Guards | [x]", Phone.Screen(output, "tap #3/switch"));
                Assert.Contains("Entry : Downspouts; Guards", Phone.Screen(output, "tap Back"));
                // The stored answer joins the picked values with '|', while the entry shows their
                // labels joined with '; '.
                Assert.Equal("1|2", (string)phone.Question(10114)["answer"]);
                Assert.False((bool)phone.Question(10114)["incomplete"]);

                // The reopened list shows the saved picks ticked; tapping #2 and #3 again clears
                // both.
                var again = Phone.Screen(phone.Run(Phone.Then101("tap #2", "tap #4/dropdown.png", "tap #2/switch", "tap #3/switch", "tap Back")), "tap #4/dropdown.png");
                Assert.Contains("#2 Label: Downspouts | [x]", again);
                Assert.Contains("#4 Label: Splash blocks | [ ]", again);
                // Nothing picked any more: the answer is blank and incomplete again.
                Assert.Equal("", (string)phone.Question(10114)["answer"]);
                Assert.True((bool)phone.Question(10114)["incomplete"]);
            }
        }

        [Fact]
        public void DateTimePickerSetsTheTimestampAnswer()
        {
            using (var phone = new Phone())
            {
                // The date command sets the picker's year, month, day, hour and minute, and
                // tapping date applies them.
                var output = phone.Refreshed(Phone.Then101("tap #1", "tap #6/Set Time", "type date 2026 Mar 05 10 30", "tap date"));

                Assert.Contains("== DateTimePickerPage ==", Phone.Screen(output, "tap #6/Set Time"));
                // Timestamp answers are arrays, and the first element holds the text in
                // month/day/year, 24-hour form.
                Assert.Equal("03/05/2026 10:30:00", (string)phone.Question(10106)["answer"][0]);
                Assert.False((bool)phone.Question(10106)["incomplete"]);
                Assert.Contains("Arrival time | [requiredgreen.png] | Entry : 03/05/2026 10:30:00", Phone.Screen(phone.Run(Phone.Then101("tap #1")), "tap #1"));
            }
        }

        [Fact]
        public void SearchListsTheQuestionsHoldingTheTextAndOpensThemOnTheQuestionPage()
        {
            using (var phone = new Phone())
            {
                // The search for Roof opens its hits on a QuestionPage where Roof vents is row #6,
                // so "type #6 4" answers 10119 there. An empty search then runs, and Screen
                // returns that second search.
                var output = phone.Refreshed(Phone.Then101("tap hamburgerblack.png", "tap Search", "type Entry Roof", "tap Search", "tap Open", "type #6 4",
                    "back", "type Entry", "tap Search"));

                Assert.Contains("== Search Page ==", Phone.Screen(output, "type Entry Roof"));
                var hits = Phone.Screen(output, "tap Open");
                Assert.Contains("== QuestionPage ==", hits);
                Assert.Contains("#6 Label: Roof vents", hits);
                // Gutters installed? does not hold the text, so it is left out.
                Assert.DoesNotContain("Gutters installed?", hits);
                Assert.Equal(4, (int)phone.Question(10119)["answer"]);
                // An empty search holds in every question (every text contains "").
                Assert.Contains("Label: Condition", Phone.Screen(output, "tap Search"));
            }
        }

        // The failed and note buttons of a question on All Questions (#11: Gutters installed?) open the plain pickers.
        static readonly string[] AllQuestions = { "tap hamburgerblack.png", "tap All Questions" };

        [Fact]
        public void FailedReasonListGivesTheQuestionTheChosenReasonsAndCancelKeepsThem()
        {
            using (var phone = new Phone())
            {
                // The orange failed icon on #11 opens the reasons list. Rows #2 and #3 are
                // switched on, and Select saves them.
                phone.Refreshed(Phone.Then101(AllQuestions.Concat(new[] { "tap #11/failedorange.png", "tap #2/switch", "tap #3/switch", "tap Select" }).ToArray()));

                // Chosen reasons are stored as their values joined by '|'.
                Assert.Equal("2|3", (string)phone.Question(10111)["failedReasons"]);

                // Once reasons are saved the icon becomes failedred.png. Toggling #1 and then
                // tapping Cancel leaves the stored reasons as they were.
                var again = phone.Run(Phone.Then101(AllQuestions.Concat(new[] { "tap #11/failedred.png", "tap #1/switch", "tap Cancel" }).ToArray()));
                Assert.Contains("#2 Label: Damaged | [x]", Phone.Screen(again, "tap #11/failedred.png"));
                Assert.Contains("== QuestionInteractivePage ==", Phone.Screen(again, "tap Cancel"));
                Assert.Equal("2|3", (string)phone.Question(10111)["failedReasons"]);
            }
        }

        [Fact]
        public void LookupCommentGivesTheQuestionTheChosenPredefinedComments()
        {
            using (var phone = new Phone())
            {
                // Rows #1 and #3 of the predefined comments are picked, and #2 stays off.
                var output = phone.Refreshed(Phone.Then101(AllQuestions.Concat(new[] { "tap #11/notedefault.png", "tap #1/switch", "tap #3/switch", "tap Select" }).ToArray()));

                Assert.Contains("#2 Label: See photo | [ ]", Phone.Screen(output, "tap #3/switch"));
                // The picked comments are joined with " | " into commentText.
                Assert.Equal("Looks good | Builder notified", (string)phone.Question(10111)["commentText"]);
                // With a comment set, the note icon shows green when All Questions is reopened.
                Assert.Contains("[ImageButton notegreen.png]", Phone.Screen(phone.Run(Phone.Then101(AllQuestions)), "tap All Questions"));
            }
        }
    }
}
