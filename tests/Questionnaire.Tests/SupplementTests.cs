/*
 * Scripts the supplements of inspection 101's questions (notes, photos, canvases, signatures and
 * PDF answers). It checks both the stored question fields and the attachment bytes behind them.
 * Refreshed101 points the pick folder and the camera at the repository's test files before opening
 * 101. Blob and ProfileSignature follow an attachment's SHA-1 digest to its .blob file in the
 * exported database folder. Several tests run a second script with Run on the same Phone to show
 * that saved data is read back after a restart.
 */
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
        // The test files the user picks from or photographs (stubs/Office/data/files).
        static string TestFiles()
        {
            // Climbs from the test binaries until it reaches the directory holding
            // Questionnaire.sln, trimming the trailing separator so that each GetDirectoryName
            // call goes up one level.
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Questionnaire.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            return Path.Combine(root, "stubs", "Office", "data", "files");
        }

        static string Refreshed101(Phone phone, params string[] then)
        {
            // Both variables are set on every call because environment variables are process-wide,
            // and ACancelledPickChangesNothing leaves ONYX_PICK_DIR on an empty folder.
            Environment.SetEnvironmentVariable("ONYX_PICK_DIR", TestFiles());
            Environment.SetEnvironmentVariable("ONYX_CAMERA_PHOTO", Path.Combine(TestFiles(), "roof-gps.jpg"));
            return phone.Refreshed(Phone.Open101.Concat(then).ToArray());
        }

        static byte[] Blob(Phone phone, JToken file)
        {
            // A digest reads "sha1-<base64>". The five-character prefix is cut off and the base64
            // decodes to the 20-byte SHA-1, written as 40 lower-case hex characters. Those
            // characters name Attachments/<hex>.blob.
            var hex = Convert.ToHexString(Convert.FromBase64String(((string)file["content"]["digest"]).Substring("sha1-".Length))).ToLowerInvariant();
            return File.ReadAllBytes(Path.Combine(phone.DataDir, "inspector1@onyx.example", "questionnaire.cblite2", "Attachments", hex + ".blob"));
        }

        // The inspector's profile signature: the blob the user-info document names, read from its attachment file.
        static byte[] ProfileSignature(Phone phone)
        {
            var folder = Path.Combine(phone.DataDir, "userinfo.cblite2");
            var doc = (JObject)JObject.Parse(File.ReadAllText(Path.Combine(folder, "db.json")))["docs"]["userinfo"]["body"];
            // With ?., a profile without inspectorSignature gives a null digest and so a null
            // result instead of an exception.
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
                // FF D8 is the JPEG start-of-image marker, so the strokes were saved as a JPEG.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, signature.Take(2));

                // Saving the pad without drawing must leave the earlier signature bytes unchanged.
                phone.Run("tap hamburgerwhite.png", "tap My Signature", "tap Save");
                Assert.Equal(signature, ProfileSignature(phone));
            }
        }

        [Fact]
        public void ANoteAndAPredefinedCommentAreSavedOnTheQuestionAndReadBackAfterARestart()
        {
            using (var phone = new Phone())
            {
                // notedefault.png on question #1 of section #2 opens the note editor, and the
                // typed text goes into Editor.
                var output = Refreshed101(phone, "tap #2", "tap #1/notedefault.png", "type Editor Ladder needed", "back");

                // Once a note exists, the row shows notegreen.png instead of notedefault.png.
                Assert.Contains("#1 Label: Gutters installed? | [required.png] | [failedorange.png] | [notegreen.png]", Phone.Screen(output, "back"));
                Assert.Equal("Ladder needed", (string)phone.Question(10111)["commentText"]);

                // In the second run the green note icon opens the saved note. Switching predefined
                // comment #2 on and adding it replaces commentText.
                output = phone.Run(Phone.Open101.Concat(new[] { "tap #2", "tap #1/notegreen.png", "tap #2/switch", "tap Add Predefined Comments", "back" }).ToArray());
                // The note from the first run is shown again here.
                Assert.Contains("Editor : Ladder needed", Phone.Screen(output, "tap #1/notegreen.png"));
                Assert.Equal("See photo", (string)phone.Question(10111)["commentText"]);
            }
        }

        [Fact]
        public void AnUploadedPhotoKeepsItsBytesAndExifPositionInFilesAfterARestart()
        {
            using (var phone = new Phone())
            {
                // uploadimg.png picks from ONYX_PICK_DIR, which Refreshed101 set to the test
                // files.
                var output = Refreshed101(phone, "tap #2", "tap #1/cameradefault.png", "tap uploadimg.png", "back");

                Assert.Contains("Gallery pick (Select Picture): roof-gps.jpg", output);
                var file = phone.Question(10111)["files"].Single();
                // The stored blob is byte-for-byte the picked file.
                Assert.Equal(File.ReadAllBytes(Path.Combine(TestFiles(), "roof-gps.jpg")), Blob(phone, file));
                // Compared to three decimal places, so -79.982 matches any longitude that rounds
                // to it.
                Assert.Equal(-79.982, (double)file["geoLocX"], 3);
                Assert.Equal(40.446, (double)file["geoLocY"], 3);
                Assert.False((bool)file["isTakenPhoto"]);
                // In a fresh run the camera icon is green and its page lists the image.
                Assert.Contains("#1 Image", Phone.Screen(phone.Run(Phone.Open101.Concat(new[] { "tap #2", "tap #1/cameragreen.png" }).ToArray()), "tap #1/cameragreen.png"));
            }
        }

        [Fact]
        public void ATakenPhotoIsStoredAsTakenWithItsTag()
        {
            using (var phone = new Phone())
            {
                // camera.png takes the photo that ONYX_CAMERA_PHOTO names, here roof-gps.jpg.
                Refreshed101(phone, "tap #2", "tap #1/cameradefault.png", "tap camera.png", "back");

                var file = phone.Question(10111)["files"].Single();
                Assert.True((bool)file["isTakenPhoto"]);
                Assert.False(string.IsNullOrEmpty((string)file["tag"]));
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, Blob(phone, file).Take(2));
            }
        }

        [Fact]
        public void ACancelledPickChangesNothing()
        {
            // An empty folder under temp, so the pick finds nothing to return.
            var empty = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "onyx-test-empty-pick")).FullName;
            using (var phone = new Phone())
            {
                Environment.SetEnvironmentVariable("ONYX_PICK_DIR", empty);
                var output = phone.Refreshed(Phone.Open101.Concat(new[] { "tap #2", "tap #1/cameradefault.png", "tap uploadimg.png", "back" }).ToArray());

                Assert.Contains("cancelled", output);
                // files stays null rather than becoming an empty array, and the icons stay at
                // their defaults.
                Assert.Null(phone.Question(10111)["files"]);
                Assert.Contains("[notedefault.png] | [cameradefault.png]", Phone.Screen(output, "back"));
            }
        }

        [Fact]
        public void APdfAnswerKeepsTheUploadedPdfWithAPageInsertedAndOneDeletedAfterARestart()
        {
            using (var phone = new Phone())
            {
                // Question #13's PDF answer gets the uploaded form. Two pages are inserted, and
                // then layer 1 is deleted after OK.
                var output = Refreshed101(phone, "tap #2", "tap #13/canvasgreen.png", "tap Upload PDF", "tap Insert Page", "tap Insert Page",
                    "tap Layers#1", "tap Delete", "answer OK", "tap Save");

                Assert.Contains("File pick: form101.pdf", output);
                // The uploaded form has one page, so two inserts give 3 pages; deleting one leaves
                // 2.
                Assert.Contains("PDF PdfViewer: page 3 of 3", Phone.Screen(output, "tap Layers#1"));
                Assert.Contains("PDF PdfViewer: page 2 of 2", Phone.Screen(output, "answer OK"));
                // "%PDF" is the PDF file header, so the stored file is still a PDF.
                Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(Blob(phone, phone.Question(10123)["files"].Single()).Take(4).ToArray()));
                // A restart reopens the answer with 2 pages.
                Assert.Contains("of 2", Phone.Screen(phone.Run(Phone.Open101.Concat(new[] { "tap #2", "tap #13/canvasgreen.png" }).ToArray()), "tap #13/canvasgreen.png"));
            }
        }

        [Fact]
        public void GetOriginalFormRestoresThePdfAnswerFromAzureStorage()
        {
            using (var phone = new Phone())
            {
                // Inserting a page takes the existing PDF answer to 2 pages. getorigform.png,
                // confirmed with Yes and followed by a wait, restores it to 1 page.
                var output = Refreshed101(phone, "tap #2", "tap #13/canvasgreen.png", "tap Insert Page", "tap Save", "tap #13/getorigform.png",
                    "answer Yes", "wait", "tap #13/canvasgreen.png");

                Assert.Contains("PDF PdfViewer: page 2 of 2", Phone.Screen(output, "tap Insert Page"));
                Assert.Contains("DIALOG confirm: : Are you sure you want to restore original form?", Phone.Screen(output, "tap #13/getorigform.png"));
                Assert.Contains("PDF PdfViewer: page 1 of 1", Phone.Screen(output, "tap #13/canvasgreen.png"));
            }
        }

        [Fact]
        public void TheSignatureAnswerIsSignedTakenUploadedAndClearedInFiles()
        {
            using (var phone = new Phone())
            {
                // The script prefix is kept so that later runs reach the same Incomplete list,
                // where #5 is Builder signature.
                var incomplete = Phone.Open101.Concat(new[] { "tap hamburgerblack.png", "tap Incomplete" });
                var output = Refreshed101(phone, "tap hamburgerblack.png", "tap Incomplete", "tap #5/Sign Digitally", "draw SignaturePad 20,20 80,90 160,30", "tap Save");

                Assert.Contains("#5 Label: Builder signature", Phone.Screen(output, "tap Incomplete"));
                Assert.Contains("== Signature ==", Phone.Screen(output, "tap #5/Sign Digitally"));
                var signed = Blob(phone, phone.Question(10109)["files"].Single());
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, signed.Take(2));

                // Capture Image replaces the signed file, so the only file left is a taken photo.
                phone.Run(incomplete.Append("tap #5/Capture Image").ToArray());
                Assert.True((bool)phone.Question(10109)["files"].Single()["isTakenPhoto"]);

                phone.Run(incomplete.Concat(new[] { "tap #5/Upload Image", "tap #5/Clear" }).ToArray());
                // Upload followed by Clear leaves files as an empty array, unlike the null left by
                // a cancelled pick.
                Assert.Empty(phone.Question(10109)["files"]);
            }
        }

        [Fact]
        public void APhotoEditedWithAnOverlayIsUpdatedAndADeletedOneIsMarkedDeleted()
        {
            using (var phone = new Phone())
            {
                // Edit on the uploaded photo opens FlipImagePage, where text.png and uploadimg.png
                // add an overlay before the two Saves.
                var output = Refreshed101(phone, "tap #2", "tap #1/cameradefault.png", "tap uploadimg.png", "swipe #1 left", "tap #1/Edit",
                    "tap text.png", "tap uploadimg.png", "tap Save", "tap Save");

                Assert.Contains("== FlipImagePage ==", Phone.Screen(output, "tap uploadimg.png"));
                var file = phone.Question(10111)["files"].Single();
                // updatedId is set, and the bytes differ from the source file while still starting
                // as a JPEG.
                Assert.False(string.IsNullOrEmpty((string)file["updatedId"]));
                Assert.NotEqual(File.ReadAllBytes(Path.Combine(TestFiles(), "roof-gps.jpg")), Blob(phone, file));
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, Blob(phone, file).Take(2));

                // Delete keeps the file entry but marks it deleted, so Single still finds it while
                // the row's icon returns to cameradefault.png.
                output = phone.Run(Phone.Open101.Concat(new[] { "tap #2", "tap #1/cameragreen.png", "swipe #1 left", "tap #1/Delete", "back" }).ToArray());
                Assert.True((bool)phone.Question(10111)["files"].Single()["deleted"]);
                Assert.Contains("[notedefault.png] | [cameradefault.png]", Phone.Screen(output, "back"));
            }
        }

        [Fact]
        public void TheCanvasAnswerStoresTheDrawnJpegInFiles()
        {
            using (var phone = new Phone())
            {
                // Question #11's canvas takes a text overlay and an uploaded image before the two
                // Saves.
                Refreshed101(phone, "tap #2", "tap #11/canvasblack.png", "tap text.png", "tap uploadimg.png", "tap Save", "tap Save");

                var file = phone.Question(10121)["files"].Single();
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, Blob(phone, file).Take(2));
                // Storing the drawn file also clears incomplete, and the row's icon turns green.
                Assert.False((bool)phone.Question(10121)["incomplete"]);
                var output = phone.Run(Phone.Open101.Append("tap #2").ToArray());
                Assert.Contains("#11 Label: Mark damage on the roof photo | [ImageButton canvasgreen.png]", Phone.Screen(output, "tap #2"));
            }
        }

        [Fact]
        public void ATensionGridIsDrawnOnTheCanvasPageWithItsStrokeInAnswerAndTheFlattenedJpegInFiles()
        {
            using (var phone = new Phone())
            {
                // Question #12 opens CanvasViewPage. The pencil draws through three points and
                // save.png stores the drawing.
                var output = Refreshed101(phone, "tap #2", "tap #12/canvasblack.png", "tap pencil.png", "draw CanvasView 10,10 100,100 200,50",
                    "tap save.png");

                Assert.Contains("== CanvasViewPage ==", Phone.Screen(output, "tap #12/canvasblack.png"));
                var question = phone.Question(10122);
                var stroke = question["answer"].Single();
                Assert.Equal("PATH", (string)stroke["ctrlType"]);
                // The stroke's x values follow the three drawn points in order: 10, 100 and 200.
                Assert.Equal(new[] { 10.0, 100.0, 200.0 }, stroke["path"].Select(p => (double)p["x"]));
                // Besides the stroke in answer, the flattened drawing is stored in files as a
                // JPEG.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, Blob(phone, question["files"].Single()).Take(2));
            }
        }

        [Fact]
        public void AQuickPhotoOnAllQuestionsIsTakenStraightIntoTheQuestionsFiles()
        {
            using (var phone = new Phone())
            {
                // Row #4 of All Questions is question 10104. cameraflash.png takes the photo
                // straight into its files without opening the supplement page.
                Refreshed101(phone, "tap hamburgerblack.png", "tap All Questions", "tap #4/cameraflash.png");

                var photo = phone.Question(10104)["files"].Single();
                Assert.True((bool)photo["isTakenPhoto"]);
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, Blob(phone, photo).Take(2));
            }
        }

        [Fact]
        public void AFailedReasonPickedOnTheSupplementPageIsSavedWithItsId()
        {
            using (var phone = new Phone())
            {
                // failedorange.png opens the failed reasons, and switching #2 picks Damaged.
                var output = Refreshed101(phone, "tap #2", "tap #1/failedorange.png", "tap #2/switch", "back");

                Assert.Contains("#2 Label: Damaged | [x]", Phone.Screen(output, "tap #2/switch"));
                // failedReasons stores the picked reason's id as the string "2", not its label.
                Assert.Equal("2", (string)phone.Question(10111)["failedReasons"]);
                // With a reason picked, the row's failed icon turns from orange to red.
                Assert.Contains("Gutters installed? | [required.png] | [failedred.png]", Phone.Screen(output, "back"));
            }
        }
    }
}
