using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Questionnaire.Tests
{
    // Notes, photos, drawings, signatures and PDFs. Needs the office stand-in and Azurite.
    public class SupplementTests
    {
        // The inspector's profile signature: the blob the user-info document names, read from its attachment file.
        static byte[] ProfileSignature(Phone phone)
        {
            var folder = Path.Combine(phone.DataDir, "userinfo.cblite2");
            var doc = (JObject)JObject.Parse(File.ReadAllText(Path.Combine(folder, "db.json")))["docs"]["userinfo"]["body"];
            var digest = (string)doc["inspectorSignature"]?["digest"];
            if (digest == null)
            {
                return null;
            }

            var hex = Convert.ToHexString(Convert.FromBase64String(digest.Substring("sha1-".Length))).ToLowerInvariant();
            return File.ReadAllBytes(Path.Combine(folder, "Attachments", hex + ".blob"));
        }

        [Fact]
        public void MySignatureTurnsTheStrokesIntoAJpegOnTheProfileAndAnEmptyPadKeepsIt()
        {
            using (var phone = new Phone())
            {
                var output = phone.SignIn("tap hamburgerwhite.png", "tap My Signature", "draw SignaturePad 20,20 80,90 160,30 240,100", "tap Save");

                Assert.Contains("== Signature ==", Phone.Screen(output, "tap My Signature"));
                Assert.Contains("== ProjectPage ==", Phone.Screen(output, "tap Save"));
                var signature = ProfileSignature(phone);
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, signature.Take(2));

                phone.Run("tap hamburgerwhite.png", "tap My Signature", "tap Save");
                Assert.Equal(signature, ProfileSignature(phone));
            }
        }
    }
}
