/*
 * Fills cells of the Interior grid of inspection 101 in one run. It then checks each screen
 * reached on the way and the values saved in the questions behind the grid's radio, dropdown,
 * checkbox and comment cells.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Questionnaire.Tests
{
    // The grid of inspection 101's Interior section (question 10127, rows Kitchen and Bath of stubs/Office/data/inspections/101.json).
    // Needs the office stand-in and Azurite.
    public class GridTests
    {
        [Fact]
        public void AGridsRadioDropDownsCheckBoxAndCommentAnswersAreSavedToTheirQuestions()
        {
            using (var phone = new Phone())
            {
                // Tapping the note, typing and going back returns to the grid, where the note icon
                // is expected to turn green.
                var output = phone.Refreshed("tap hamburgerwhite.png", "tap Sort by ID", "tap MainListView#1", "tap #3", "tap #1/canvasblack.png",
                    "tap checkbox3", "type Kitchen Tile|2", "tap checkbox@4", "tap notedefault.png", "type Editor Cabinet door loose", "back",
                    "tap dropdown.png", "tap #3");

                var grid = Phone.Screen(output, "tap #1/canvasblack.png");
                Assert.Contains("== GridPage ==", grid);
                Assert.Contains("[Room checklist]", grid);
                Assert.Contains("Label: Bath", grid);
                Assert.Contains("== QuestionSupplementPage ==", Phone.Screen(output, "tap notedefault.png"));
                Assert.Contains("[ImageButton notegreen.png]", Phone.Screen(output, "back"));
                Assert.Contains("== DropdownPage ==", Phone.Screen(output, "tap dropdown.png"));
                Assert.Contains("Entry : Premium", Phone.Screen(output, "tap #3"));
                // These values are checked in the stored documents, so a value that is shown but
                // not saved fails the test.
                Assert.Equal(2, (int)phone.Question(10129)["answer"]);
                Assert.Equal(2, (int)phone.Question(10140)["answer"]);
                Assert.True((bool)phone.Question(10141)["answer"]);
                Assert.False((bool)phone.Question(10141)["incomplete"]);
                // The text typed into the Editor of the supplement page is saved as the question's
                // commentText.
                Assert.Equal("Cabinet door loose", (string)phone.Question(10142)["commentText"]);
                Assert.Equal(2, (int)phone.Question(10152)["answer"]);
                Assert.Equal(0, (int)phone.Question(10131)["answer"]);
                Assert.Equal(-1, (int)phone.Question(10143)["answer"]);
            }
        }
    }
}
