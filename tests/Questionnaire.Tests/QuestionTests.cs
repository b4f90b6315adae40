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
        static readonly string[] Open101 = { "tap hamburgerwhite.png", "tap Sort by ID", "tap MainListView#1" };

        static string[] Then(params string[] commands)
        {
            return Open101.Concat(commands).ToArray();
        }

        static JToken Question(Phone phone, long qqii_Id)
        {
            var db = JObject.Parse(File.ReadAllText(Path.Combine(phone.DataDir, "inspector1@onyx.example", "questionnaire.cblite2", "db.json")));
            return db["docs"]["qqi_101"]["body"]["questions"].First(q => (long)q["qqii_Id"] == qqii_Id);
        }

        [Fact]
        public void TextAnswersAreSavedAndShownAgainAfterARestart()
        {
            using (var phone = new Phone())
            {
                phone.Refreshed(Then("tap #1", "type #4 Bob Smith", "type #5 All good", "type #8 Fence check", "type #8/2 done"));

                Assert.Equal("Bob Smith", (string)Question(phone, 10104)["answer"]);
                Assert.False((bool)Question(phone, 10104)["incomplete"]);
                Assert.Equal("All good", (string)Question(phone, 10105)["answer"]);
                Assert.Equal("Fence check", (string)Question(phone, 10108)["question"]);
                Assert.Equal("done", (string)Question(phone, 10108)["answer"]);

                var general = Phone.Screen(phone.Run(Then("tap #1")), "tap #1");
                Assert.Contains("#1 Label: Read the site safety notes before starting. | Label: Hard hats required on site.", general);
                Assert.Contains("#2 Label: Roof plan | Label: Open roof plan", general);
                Assert.Contains("Site superintendent name | [requiredgreen.png] | [] | [notedefault.png] | [cameradefault.png] | Entry : Bob Smith", general);
                Assert.Contains("Entry : Fence check | Entry : done", general);
            }
        }
    }
}
