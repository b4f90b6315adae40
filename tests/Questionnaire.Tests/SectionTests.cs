/*
 * Drives a scripted phone through the section list of inspection 101 and checks both the screens
 * it renders and the stored inspection document. Each test opens a fresh Phone in a using block
 * and runs Phone.Open101 plus its own gestures through Refreshed. It then reads screens with
 * Phone.Screen, or section fields through Section. Tests that check persistence run a second
 * script with Run on the same Phone, so the second run starts from the data the first one stored.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Questionnaire.Tests
{
    // The sections of inspection 101 (stubs/Office/data/inspections/101.json). Needs the office stand-in and Azurite.
    public class SectionTests
    {
        /// <summary>
        /// Picks the section whose qsi_Id matches from the sections array of document qqi_101.
        /// First throws when no section has that id, so a missing section fails the test instead of
        /// yielding null.
        /// </summary>
        static JToken Section(Phone phone, long qsi_Id)
        {
            return phone.Doc("qqi_101")["sections"].First(s => (long)s["qsi_Id"] == qsi_Id);
        }

        [Fact]
        public void OpeningAnInspectionShowsItsSectionsAndTheCategoryFilterNarrowsThem()
        {
            using (var phone = new Phone())
            {
                // The filter step comes after the Open101 steps, so the screen read at "tap
                // MainListView#1" is the list before filtering and the screen at the typed step is
                // the narrowed one.
                var output = phone.Refreshed(Phone.Open101.Concat(new[] { "type Categories Interior" }).ToArray());

                var sections = Phone.Screen(output, "tap MainListView#1");
                Assert.Contains("== GridSectionListPage ==", sections);
                Assert.Contains("#2 Label: Roof Main", sections);
                Assert.Contains("#5 Label: Bath", sections);
                var interior = Phone.Screen(output, "type Categories Interior");
                Assert.Contains("#1 Label: Interior", interior);
                // Roof Main was listed as #2 before filtering, so its absence here shows that the
                // Interior filter removed it.
                Assert.DoesNotContain("Roof Main", interior);
            }
        }

        [Fact]
        public void SwipeNAMarksTheSectionAndKeepsItAfterARestart()
        {
            using (var phone = new Phone())
            {
                phone.Refreshed(Phone.Open101.Concat(new[] { "swipe #3 right", "tap #3/N/A" }).ToArray());
                Assert.True((bool)Section(phone, 1003)["na"]);

                // The same swipe and tap toggle N/A again on a restart without a refresh. It can
                // only read false here if the true from the first run was kept.
                phone.Run(Phone.Open101.Concat(new[] { "swipe #3 right", "tap #3/N/A" }).ToArray());
                Assert.False((bool)Section(phone, 1003)["na"]);
            }
        }

        [Fact]
        public void QuickAcceptAnswersTheSectionsIncompleteQuestionsWithTheirQuickAcceptValue()
        {
            using (var phone = new Phone())
            {
                // Swiping section #2 left reveals its Q/A action.
                phone.Refreshed(Phone.Open101.Concat(new[] { "swipe #2 left", "tap #2/Q/A" }).ToArray());

                var questions = phone.Doc("qqi_101")["questions"];
                // Radio question 10111 takes the value 1 and is no longer incomplete.
                var radio = questions.First(q => (long)q["qqii_Id"] == 10111);
                Assert.Equal(1, (int)radio["answer"]);
                Assert.False((bool)radio["incomplete"]);
                // Dropdown 10112 of the same section stays incomplete, so Q/A does not answer
                // every question it finds.
                var dropdown = questions.First(q => (long)q["qqii_Id"] == 10112);
                Assert.True((bool)dropdown["incomplete"]);
            }
        }

        [Fact]
        public void EditSavesTheSuffixAndNAWhileCancelKeepsTheSection()
        {
            using (var phone = new Phone())
            {
                // On section #1 the typed suffix is saved together with the switch, which sets
                // N/A. Section #5 gets a suffix typed but is cancelled.
                var output = phone.Refreshed(Phone.Open101.Concat(new[] { "swipe #1 left", "tap #1/Edit", "type General West", "tap switch", "tap Save",
                    "swipe #5 left", "tap #5/Edit", "type Bath Upstairs", "tap Cancel" }).ToArray());

                Assert.Contains("== Section Editing ==", Phone.Screen(output, "tap #1/Edit"));
                Assert.Contains("#1 Label: General West", Phone.Screen(output, "tap Save"));
                Assert.Equal("West", (string)Section(phone, 1001)["sectionSuffix"]);
                Assert.True((bool)Section(phone, 1001)["na"]);
                // Section 1005 still has an empty suffix, so nothing typed before Cancel is
                // stored.
                Assert.Equal("", (string)Section(phone, 1005)["sectionSuffix"]);
            }
        }

        [Fact]
        public void LongPressMassUpdateSetsNAForSeveralSections()
        {
            using (var phone = new Phone())
            {
                // Holding #2 opens the mass update. Only #4 and #5 are switched, and "back" leaves
                // it.
                var output = phone.Refreshed(Phone.Open101.Concat(new[] { "hold #2", "tap #4/switch", "tap #5/switch", "back" }).ToArray());

                Assert.Contains("#4 [x] | Label: Kitchen", Phone.Screen(output, "tap #5/switch"));
                Assert.True((bool)Section(phone, 1004)["na"]);
                Assert.True((bool)Section(phone, 1005)["na"]);
                // Section 1003 was never switched and keeps na false, so the update touches only
                // the ticked rows.
                Assert.False((bool)Section(phone, 1003)["na"]);
            }
        }

        [Fact]
        public void MenuEntriesRequestTheirPagesAndTheCustomerSmsIsComposed()
        {
            using (var phone = new Phone())
            {
                // The hamburger menu is reopened before each entry because each choice navigates
                // away from it.
                var output = phone.Refreshed(Phone.Open101.Concat(new[] { "tap hamburgerblack.png", "tap Customer SMS", "tap hamburgerblack.png", "tap Submit", "back",
                    "tap hamburgerblack.png", "tap All Questions" }).ToArray());

                Assert.Contains("SMS composer: to +15550101: superintendent, I am going to 12 Oak Lane - Roof", Phone.Screen(output, "tap Customer SMS"));
                // Mandatory questions are open: Submit falls back to the incomplete mandatory list (a question page).
                Assert.Contains("== QuestionPage ==", Phone.Screen(output, "tap Submit"));
                Assert.Contains("Site superintendent name", Phone.Screen(output, "tap Submit"));
                // All Questions opens the interactive question page rather than the plain one that
                // Submit fell back to.
                Assert.Contains("== QuestionInteractivePage ==", Phone.Screen(output, "tap All Questions"));
            }
        }
    }
}
