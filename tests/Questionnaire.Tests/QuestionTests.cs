/*
 * Exercises answering the questions of inspection 101 on the question page: text, number, formula
 * and expression answers, then radio, checkbox, grid and timestamp choices. It also covers the
 * swipe actions, collapsing a question, the section menu and the sections menu lists. Each test
 * runs a script from Phone.Then101 after a refresh and checks the stored question through
 * Phone.Question by qqii_Id; some also reopen the page in a new process to read what is shown. A
 * first "tap #n" opens section n, and later "#n" addresses the nth row of that section's list.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Questionnaire.Tests
{
    // The questions of inspection 101 (stubs/Office/data/inspections/101.json): section 1 General, 2 Roof.
    // Needs the office stand-in and Azurite.
    public class QuestionTests
    {
        [Fact]
        public void TextAnswersAreSavedAndShownAgainAfterARestart()
        {
            using (var phone = new Phone())
            {
                // In section 1, #8 has two entries: the question text itself (typed into #8) and
                // its answer (#8/2).
                phone.Refreshed(Phone.Then101("tap #1", "type #4 Bob Smith", "type #5 All good", "type #8 Fence check", "type #8/2 done"));

                Assert.Equal("Bob Smith", (string)phone.Question(10104)["answer"]);
                // A non-empty answer clears incomplete.
                Assert.False((bool)phone.Question(10104)["incomplete"]);
                Assert.Equal("All good", (string)phone.Question(10105)["answer"]);
                Assert.Equal("Fence check", (string)phone.Question(10108)["question"]);
                Assert.Equal("done", (string)phone.Question(10108)["answer"]);

                // A new process reopens section 1 to show the saved text; rows #1 and #2 are a
                // note row and a roof plan row.
                var general = Phone.Screen(phone.Run(Phone.Then101("tap #1")), "tap #1");
                Assert.Contains("#1 Label: Read the site safety notes before starting. | Label: Hard hats required on site.", general);
                Assert.Contains("#2 Label: Roof plan | Label: Open roof plan", general);
                Assert.Contains("Site superintendent name | [requiredgreen.png] | [] | [notedefault.png] | [cameradefault.png] | Entry : Bob Smith", general);
                Assert.Contains("Entry : Fence check | Entry : done", general);
            }
        }

        [Fact]
        public void NumberAnswersFeedTheFormulaAndExpressionsAndANonNumberLeavesTheAnswerAsItWas()
        {
            using (var phone = new Phone())
            {
                // In section 2, #5 and #6 take 40 and 60, #9 gets text that is not a number, and
                // #10 has two number entries.
                var output = phone.Refreshed(Phone.Then101("tap #2", "type #5 40", "type #6 60", "type #9 abc", "type #10 3", "type #10/2 5"));

                // The formula answer 10117 reads 2400, which is 40 × 60, and it is shown on #7
                // Roof area.
                Assert.Equal(2400.0, (double)phone.Question(10117)["answer"]);
                // The expression answer 10118 is stored as the string "True".
                Assert.Equal("True", (string)phone.Question(10118)["answer"]);
                Assert.Contains("#7 Label: Roof area | Entry : 2400", Phone.Screen(output, "type #10/2 5"));
                // Number: the converter cannot read "abc", so the entry shows it but the answer stays blank and incomplete.
                Assert.Contains("Roof vents | [required.png] | [] | [notedefault.png] | [cameradefault.png] | Entry : abc", Phone.Screen(output, "type #9 abc"));
                Assert.Equal("", (string)phone.Question(10119)["answer"]);
                Assert.True((bool)phone.Question(10119)["incomplete"]);
                // The two entries of #10 are stored joined by '|', giving "3|5".
                Assert.Equal("3|5", (string)phone.Question(10120)["answer"]);
                Assert.False((bool)phone.Question(10120)["incomplete"]);
            }
        }

        [Fact]
        public void ChoiceAnswersRadioCheckboxGridRadioTimestampAndGridCommentAreSaved()
        {
            using (var phone = new Phone())
            {
                // The script visits three sections: Yes on #1 in section 2; the #7 checkbox and a
                // typed time on #6 in section 1; and a grid checkbox plus a note on #5 in section
                // 4.
                var output = phone.Refreshed(Phone.Then101("tap #2", "tap #1/Yes", "back", "tap #1", "tap #7/checkbox", "type #6 08:30", "back",
                    "tap #4", "tap #2/checkbox2", "tap #5/notedefault.png", "type Editor Grout cracked", "back"));

                Assert.Contains("[Not answered] | [*Yes] | [No]", Phone.Screen(output, "tap #1/Yes"));
                Assert.Equal(1, (int)phone.Question(10111)["answer"]);
                Assert.False((bool)phone.Question(10111)["incomplete"]);
                // The lookup expression on that answer takes its text from the lookup question's own list.
                Assert.Equal("Installed", (string)phone.Question(10126)["answer"]);
                Assert.True((bool)phone.Question(10107)["answer"]);
                // A typed time is stored in the timestamp array as "user: " followed by the text.
                Assert.Equal("user: 08:30", (string)phone.Question(10106)["answer"][0]);
                // The grid row shows one box per column; ticking the second column stores 1.
                Assert.Contains("#2 Label: Condition | [ ] | [x] | [ ]", Phone.Screen(output, "tap #2/checkbox2"));
                Assert.Equal(1, (int)phone.Question(10129)["answer"]);
                Assert.False((bool)phone.Question(10129)["incomplete"]);
                Assert.Contains("== QuestionSupplementPage ==", Phone.Screen(output, "tap #5/notedefault.png"));
                // back is in the script three times and Screen takes the last, which is the return
                // from the note page to section 4.
                Assert.Contains("#5 Label: Notes | [ImageButton notegreen.png]", Phone.Screen(output, "back"));
                Assert.Equal("Grout cracked", (string)phone.Question(10142)["commentText"]);
            }
        }

        [Fact]
        public void SwipeOptionsSetNAFailedAndForwardToNext()
        {
            using (var phone = new Phone())
            {
                // A right swipe on a row brings out the options tapped right after it.
                phone.Refreshed(Phone.Then101("tap #1", "swipe #4 right", "tap #4/N/A", "swipe #5 right", "tap #5/Inspection Failed", "tap #5/Forward To Next"));

                Assert.True((bool)phone.Question(10104)["na"]);
                Assert.True((bool)phone.Question(10105)["inspectionFailed"]);
                Assert.True((bool)phone.Question(10105)["passToFutureInspection"]);
                // Marking a question failed and forwarding it does not set N/A.
                Assert.False((bool)phone.Question(10105)["na"]);
            }
        }

        [Fact]
        public void QuickAcceptAnswersARadioWithItsValue()
        {
            using (var phone = new Phone())
            {
                var output = phone.Refreshed(Phone.Then101("tap #2", "swipe #1 left", "tap #1/Q/A"));

                // A left swipe shows Remove Note/Photo and Q/A. Q/A answers the radio on #1 with
                // Yes, stored as 1.
                Assert.Contains("swiped: [Remove Note/Photo] | [Q/A]", Phone.Screen(output, "swipe #1 left"));
                Assert.Contains("[*Yes]", Phone.Screen(output, "tap #1/Q/A"));
                Assert.Equal(1, (int)phone.Question(10111)["answer"]);
            }
        }

        [Fact]
        public void RemoveNoteAndPhotosClearsTheCommentAndTheFailedFlag()
        {
            using (var phone = new Phone())
            {
                phone.Refreshed(Phone.Then101("tap #1", "swipe #5 right", "tap #5/Inspection Failed", "swipe #5 left", "tap #5/Remove Note/Photo"));

                // Remove Note/Photo clears the failed flag set just before it and leaves
                // commentText empty.
                Assert.False((bool)phone.Question(10105)["inspectionFailed"]);
                Assert.Equal("", (string)phone.Question(10105)["commentText"]);
            }
        }

        [Fact]
        public void TappingAQuestionCollapsesAndExpandsItsAnswer()
        {
            using (var phone = new Phone())
            {
                // Tapping the label once hides the answer entry, as the show screen proves, and
                // the second tap brings it back.
                var output = phone.Refreshed(Phone.Then101("tap #1", "tap #4/Site superintendent name", "show", "tap #4/Site superintendent name"));

                Assert.DoesNotContain("Site superintendent name | [required.png] | [] | [notedefault.png] | [cameradefault.png] | Entry", Phone.Screen(output, "show"));
                // The icon is required.png because no answer was given; answered rows show
                // requiredgreen.png.
                Assert.Contains("Site superintendent name | [required.png] | [] | [notedefault.png] | [cameradefault.png] | Entry :", Phone.Screen(output, "tap #4/Site superintendent name"));
            }
        }

        [Fact]
        public void TheSectionMenuJumpsToTheChosenQuestion()
        {
            using (var phone = new Phone())
            {
                // Section Menu lists the section's questions, and choosing #9 scrolls the list to
                // that row.
                var output = phone.Refreshed(Phone.Then101("tap #2", "tap Section Menu", "tap #9"));

                Assert.Contains("== SelectionPage ==", Phone.Screen(output, "tap Section Menu"));
                Assert.Contains("#9 Label: Roof vents", Phone.Screen(output, "tap Section Menu"));
                Assert.Contains("List MainListView (at #9)", Phone.Screen(output, "tap #9"));
            }
        }

        [Fact]
        public void AnswersThatOpenAnotherPageOpenIt()
        {
            using (var phone = new Phone())
            {
                // The dropdown and multi-select questions open their own pages, as does the note
                // icon on #6.
                var output = phone.Refreshed(Phone.Then101("tap #2", "tap #2/dropdown.png", "back", "tap #4/dropdown.png", "back", "tap #6/notedefault.png"));

                Assert.Contains("== DropdownPage ==", Phone.Screen(output, "tap #2/dropdown.png"));
                Assert.Contains("== Multi-Select List ==", Phone.Screen(output, "tap #4/dropdown.png"));
                Assert.Contains("== QuestionSupplementPage ==", Phone.Screen(output, "tap #6/notedefault.png"));
            }
        }

        [Fact]
        public void TheSectionsMenuListsRunOnTheQuestionPage()
        {
            using (var phone = new Phone())
            {
                // Each list is opened from the question page's menu and left with back before the
                // next one is opened.
                var output = phone.Refreshed(Phone.Then101("tap hamburgerblack.png", "tap Incomplete", "back", "tap hamburgerblack.png", "tap Inc Mandatory", "back",
                    "tap hamburgerblack.png", "tap Header", "back", "tap hamburgerblack.png", "tap NRI", "back",
                    "tap hamburgerblack.png", "tap Failed Items", "back", "tap hamburgerblack.png", "tap Photos"));

                var incomplete = Phone.Screen(output, "tap Incomplete");
                Assert.Contains("== QuestionPage ==", incomplete);
                Assert.Contains("General notes", incomplete);
                // Incomplete shows General notes but not Acme Homes. Inc Mandatory lists Site
                // superintendent name and leaves out General notes.
                Assert.DoesNotContain("Acme Homes", incomplete);
                var mandatory = Phone.Screen(output, "tap Inc Mandatory");
                Assert.Contains("Site superintendent name", mandatory);
                Assert.DoesNotContain("General notes", mandatory);
                // The remaining lists are only checked to open on a QuestionPage.
                Assert.Contains("== QuestionPage ==", Phone.Screen(output, "tap Header"));
                Assert.Contains("== QuestionPage ==", Phone.Screen(output, "tap NRI"));
                Assert.Contains("== QuestionPage ==", Phone.Screen(output, "tap Failed Items"));
                Assert.Contains("== QuestionPage ==", Phone.Screen(output, "tap Photos"));
            }
        }
    }
}
