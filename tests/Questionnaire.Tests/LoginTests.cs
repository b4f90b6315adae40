/*
 * Checks sign-in through the Phone's login page. A wrong password or an unreachable server must
 * leave the app on that page with a message, and a good sign-in must store the inspector's
 * database, keep the password out of the user database, and open straight to the project page on
 * the next run.
 */
using System.IO;
using Xunit;

namespace Questionnaire.Tests
{
    // Needs the office stand-in and Azurite (stubs/Office/start.sh).
    public class LoginTests
    {
        [Fact]
        public void WrongPasswordStaysOnLoginWithMessage()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run("type Username inspector1@onyx.example", "type Password wrong", "tap Login");

                Assert.Contains("Label: Incorrect username or password!", output);
                Assert.EndsWith("== LoginPage ==", Last(output, "== "));
            }
        }

        [Fact]
        public void UnreachableServerShowsTheErrorAndStaysOnLogin()
        {
            // Port 9 on the local host is expected to refuse the connection, so the login error
            // appears right away.
            using (var phone = new Phone { OfficeUrl = "http://127.0.0.1:9" })
            {
                var output = phone.SignIn();

                Assert.Contains("Label: Connection refused", Phone.Screen(output, "tap Login"));
                Assert.Contains("== LoginPage ==", Phone.Screen(output, "tap Login"));
            }
        }

        [Fact]
        public void SignInSavesUserOpensDatabaseAndStaysSignedInAfterRestart()
        {
            using (var phone = new Phone())
            {
                var output = phone.SignIn();

                Assert.Contains("== ProjectPage ==", Last(output, "> tap Login"));
                var userDir = Path.Combine(phone.DataDir, "inspector1@onyx.example", "questionnaire.cblite2", "db.json");
                Assert.True(File.Exists(userDir));
                Assert.Contains("\"masterdata\"", File.ReadAllText(userDir));
                Assert.DoesNotContain("secret1", File.ReadAllText(Path.Combine(phone.DataDir, "userinfo.cblite2", "db.json")));

                // This second run has no login steps, so reaching the project page shows the
                // sign-in was kept.
                var restarted = phone.Run("show");
                Assert.DoesNotContain("LoginPage", restarted);
                Assert.Contains("== ProjectPage ==", restarted);
            }
        }

        /// <summary>
        /// Finds the last place the marker occurs in the output. For the page-header marker "== "
        /// it returns just that header line, for example "== LoginPage ==". For any other marker it
        /// returns everything from that point to the end.
        /// </summary>
        static string Last(string output, string marker)
        {
            var at = output.LastIndexOf(marker);
            var line = output.Substring(at).Split('\n')[0].Trim();
            return at < 0 ? "" : marker == "== " ? line : output.Substring(at);
        }
    }
}
