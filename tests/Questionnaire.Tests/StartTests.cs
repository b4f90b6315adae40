/*
 * Starts a phone that has no stored data with only the show step, and checks the first launch. The
 * output must report the licence refusal, a camera permission request and the login page, and the
 * user database's db.json must now exist in the phone's data directory.
 */
using System.IO;
using Xunit;

namespace Questionnaire.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartOpensUserDatabaseAndSendsUserToLogin()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run("show");

                Assert.Contains("Syncfusion licence refused", output);
                Assert.Contains("Permission request: CAMERA", output);
                Assert.Contains("== LoginPage ==", output);
                Assert.Contains("Label: Login Information", output);
                Assert.True(File.Exists(Path.Combine(phone.DataDir, "userinfo.cblite2", "db.json")));
            }
        }
    }
}
