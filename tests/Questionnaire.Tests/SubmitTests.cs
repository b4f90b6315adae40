/*
 * Runs whole submit, cancel, mail, SMS and Dropbox flows on a scripted phone and checks their
 * effects in the phone's questionnaire database, the inspections blob container, the queues and
 * the office's received folder. Messages queued through Office reach the phone only on a refresh.
 * Tests that use them therefore call Refreshed first, queue the messages, and start their Run with
 * "tap refresh.png". Counts or listings of received messages, SMS files and mail folders are taken
 * before a run and compared after it, so items left by earlier tests do not count. xUnit builds a
 * new instance for every test, so the constructor and Dispose clear the inspector queue around
 * each one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Azure.Storage.Blobs;
using Azure.Storage.Queues;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

namespace Questionnaire.Tests
{
    // Submit, send to manager, cancel/NRI, e-mail, SMS and Dropbox. Needs stubs/Office/start.sh (Azurite, the office
    // stand-in with its SMTP sink and Twilio stand-in) and the README's HTTPS_PROXY / SSL_CERT_FILE / TWILIO_* settings.
    public class SubmitTests : IDisposable
    {
        /// <summary>
        /// Shared ending of the cancel flows: it photographs the signature, marks the inspection
        /// Canceled, picks the third reason (shown as "No access"), submits to the office and
        /// waits.
        /// </summary>
        static readonly string[] SignCanceled = { "tap Take Signature Photo", "tap Canceled", "tap Select Reason", "tap #3", "tap Submit to Office", "wait" };

        public SubmitTests()
        {
            // Writes a 200 by 80 white JPEG with one black diagonal line to the temp folder.
            // ONYX_CAMERA_PHOTO then points at it, so every Take Signature Photo step has a real
            // image to upload.
            var photo = Path.Combine(Path.GetTempPath(), "onyx-test-signature.jpg");
            using (var bitmap = new SKBitmap(200, 80))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    canvas.Clear(SKColors.White);
                    canvas.DrawLine(10, 60, 190, 20, new SKPaint { Color = SKColors.Black, StrokeWidth = 4 });
                }
                File.WriteAllBytes(photo, bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
            }
            Environment.SetEnvironmentVariable("ONYX_CAMERA_PHOTO", photo);
            // Clearing here as well as after the test means each test starts without office
            // messages left in the inspector queue.
            Dispose();
        }

        // No office answer (officeReceived...) is left over for the next phone: the office uploads the inspections afresh
        // when asked.
        public void Dispose()
        {
            System.Threading.Thread.Sleep(1500);
            // This is the same queue that Office writes to.
            new QueueClient(Phone.Storage, "inspector1onyxexample").ClearMessages();
        }

        /// <summary>
        /// Builds a path under the office's received folder, taken from ONYX_OFFICE_DATA when it is
        /// set. Otherwise the path is stubs/Office/data under the directory holding
        /// Questionnaire.sln. For example, Received("qqi_101") gives &lt;data&gt;/received/qqi_101.
        /// </summary>
        static string Received(params string[] path)
        {
            var data = Environment.GetEnvironmentVariable("ONYX_OFFICE_DATA");
            if (string.IsNullOrEmpty(data))
            {
                var root = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(root, "Questionnaire.sln")))
                {
                    // BaseDirectory ends in a separator, and GetDirectoryName("/r/tests/bin/")
                    // would only drop that separator. Trimming first makes each pass climb one
                    // level, from "/r/tests/bin/" to "/r/tests". The solution file must sit in an
                    // ancestor directory.
                    root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
                }
                data = Path.Combine(root, "stubs", "Office", "data");
            }
            return Path.Combine(new[] { data, "received" }.Concat(path).ToArray());
        }

        static string[] Files(params string[] path)
        {
            var folder = Received(path);
            // A folder that does not exist yet yields an empty array, so a snapshot taken before
            // anything was received still works with Except afterwards.
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories) : new string[0];
        }

        static string[] Messages()
        {
            var file = Received("messages.jsonl");
            // Each line of messages.jsonl is one received message. Tests record the line count
            // before a run and Skip that many lines afterwards.
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        static JObject Doc(Phone phone, long qqi_Id)
        {
            // Reads the exported JSON of the inspector's questionnaire database and returns the
            // body of document qqi_<id>; for example, 101 gives docs.qqi_101.body.
            var db = JObject.Parse(File.ReadAllText(Path.Combine(phone.DataDir, "inspector1@onyx.example", "questionnaire.cblite2", "db.json")));
            return (JObject)db["docs"]["qqi_" + qqi_Id]["body"];
        }

        static string Blob(string name)
        {
            var blob = new BlobContainerClient(Phone.Storage, "inspections").GetBlobClient(name);
            // Returns null for a blob that does not exist instead of throwing.
            return blob.Exists() ? blob.DownloadContent().Value.Content.ToString() : null;
        }

        // What the office tells the inspector's phone before its next refresh.
        static void Office(params string[] messages)
        {
            // Each message is sent as base64 of its UTF-8 bytes. The manager queue's message is
            // decoded the same way in SendToManagerUploadsAndQueuesForTheManagerAndTheOffice.
            var queue = new QueueClient(Phone.Storage, "inspector1onyxexample");
            foreach (var message in messages)
            {
                queue.SendMessage(Convert.ToBase64String(Encoding.UTF8.GetBytes(message)));
            }
        }

        // The mandatory questions of 101 answered, as the question page would leave them.
        static readonly string[] Answered101 =
        {
            "{'action':'updateQuestionProperty','qqi_Id':101,'qqii_Id':10104,'property':'answer','type':'string','value':'Sam Super'}",
            "{'action':'updateQuestionProperty','qqi_Id':101,'qqii_Id':10104,'property':'incomplete','type':'boolean','value':false}",
            "{'action':'updateQuestionProperty','qqi_Id':101,'qqii_Id':10111,'property':'answer','type':'int','value':1}",
            "{'action':'updateQuestionProperty','qqi_Id':101,'qqii_Id':10111,'property':'incomplete','type':'boolean','value':false}",
        };

        [Fact]
        public void SubmitFromTheSectionsMenuUploadsTheInspectionAndTheOfficeAnswers()
        {
            using (var phone = new Phone())
            {
                // The first refresh puts inspection 101 on the phone before the office changes are
                // queued.
                phone.Refreshed();
                // Besides the answers, the office sets inspectorCategory of 101 to Regular.
                Office(Answered101.Append("{'action':'updateProperty','qqi_Id':101,'property':'inspectorCategory','type':'string','value':'Regular'}").ToArray());
                var before = Messages().Length;

                var output = phone.Run(new[] { "tap refresh.png" }.Concat(Phone.Open101)
                    .Concat(new[] { "tap hamburgerblack.png", "tap Submit", "tap Take Signature Photo", "tap Pass", "tap Submit to Office", "wait" }).ToArray());

                // After Pass, the submit page lists Builder signature as its first question.
                Assert.Contains("#1 Label: Builder signature", Phone.Screen(output, "tap Pass"));
                Assert.Contains("== ProjectPage ==", Phone.Screen(output, "wait"));
                var doc = Doc(phone, 101);
                Assert.True((bool)doc["complete"]);
                Assert.Equal("Pass", (string)doc["inspectionStatus"]);
                Assert.Contains("\"inspectionStatus\":\"Pass\"", Blob("qqi_101/qqi_101.json"));
                Assert.NotNull(Blob("qqi_101/Signature.jpg"));
                // Only the lines after `before` are searched, so a submit message from another
                // test cannot satisfy this check.
                Assert.Contains(Messages().Skip(before), m => m.Contains("\"action\":\"submit\"") && m.Contains("\"qqi_Id\":101"));
                Assert.Contains(Files("qqi_101"), f => f.EndsWith("Signature.jpg"));

                // A further refresh reads the office's reply, which reports 101 as received and
                // lists it with its Pass status.
                var refreshed = Phone.Screen(phone.Run("tap refresh.png", "wait"), "wait");
                Assert.Contains("Inspection 101 was received by office.", refreshed);
                Assert.Contains("12 Oak Lane - Roof (Pass)", refreshed);
            }
        }

        [Fact]
        public void SendToManagerUploadsAndQueuesForTheManagerAndTheOffice()
        {
            using (var phone = new Phone())
            {
                phone.Refreshed();
                Office(Answered101);
                var before = Messages().Length;
                var managerQueue = new QueueClient(Phone.Storage, "manager1onyxexample");
                // The manager queue is emptied here so that ReceiveMessage below returns this
                // test's message.
                managerQueue.ClearMessages();

                var output = phone.Run(new[] { "tap refresh.png" }.Concat(Phone.Open101)
                    .Concat(new[] { "tap hamburgerblack.png", "tap Submit", "tap Take Signature Photo", "tap Pass", "tap Select Manager", "tap #1",
                        "tap Send to Manager", "wait" }).ToArray());

                Assert.Contains("Label: manager1@onyx.example", Phone.Screen(output, "tap #1"));
                var doc = Doc(phone, 101);
                Assert.True((bool)doc["sendToManager"]);
                Assert.Equal("manager1onyxexample", (string)doc["managerQueue"]);
                Assert.Contains("\"sendToManager\":true", Blob("qqi_101/qqi_101.json"));
                // Decodes the base64 text the same way Office encodes it.
                var forManager = Encoding.UTF8.GetString(Convert.FromBase64String(managerQueue.ReceiveMessage().Value.MessageText));
                Assert.Contains("'action' : 'manager', 'qqi_Id' : 101", forManager);
                // The office's own message log gets a sendToManager entry carrying the review
                // text.
                Assert.Contains(Messages().Skip(before), m => m.Contains("\"action\":\"sendToManager\"") && m.Contains("waiting for your review: 12 Oak Lane - Roof"));
            }
        }

        [Fact]
        public void CancelWithAReasonSubmitsAndTextsTheManager()
        {
            using (var phone = new Phone())
            {
                // Snapshot of the SMS files. Except(...).Single() below requires exactly one new
                // file.
                var sms = Files("sms");
                // Swiping the first list row left reveals Cancel/NRI, which opens the submit page
                // where SignCanceled runs.
                var output = phone.Refreshed(new[] { "swipe MainListView#1 left", "tap MainListView#1/Cancel/NRI", "wait" }.Concat(SignCanceled).ToArray());

                Assert.Contains("Label: No access", Phone.Screen(output, "tap #3"));
                var doc = Doc(phone, 104);
                Assert.Equal("Canceled", (string)doc["inspectionStatus"]);
                Assert.Equal("No access", (string)doc["canceledReason"]);
                Assert.Contains("\"canceledReason\":\"No access\"", Blob("qqi_104/qqi_104.json"));
                var text = File.ReadAllText(Files("sms").Except(sms).Single());
                Assert.Contains("\"to\": \"+15555550102\"", text);
                Assert.Contains("An inspection is Canceled: 7 Birch Court - Foundation.  ID=104", text);

                // Refreshing after the cancel shows the office's receipt of 104 and lists 104 with
                // its Canceled status.
                var refreshed = Phone.Screen(phone.Run("tap refresh.png", "wait"), "wait");
                Assert.Contains("Inspection 104 was received by office.", refreshed);
                Assert.Contains("7 Birch Court - Foundation (Canceled)", refreshed);
            }
        }

        [Fact]
        public void CleanupRequestRemovesAnInspectionTheOfficeReceived()
        {
            using (var phone = new Phone())
            {
                // Cancels 104 and refreshes, so the office has received it before cleanup is
                // requested.
                phone.Refreshed(new[] { "swipe MainListView#1 left", "tap MainListView#1/Cancel/NRI", "wait" }.Concat(SignCanceled).Append("tap refresh.png").Append("wait").ToArray());

                // The refresh after Cleanup Request and its wait brings the office's reply that
                // deletes 104.
                var output = phone.Run("tap hamburgerwhite.png", "tap Cleanup Request", "wait", "tap refresh.png");

                var refreshed = Phone.Screen(output, "tap refresh.png");
                Assert.Contains("Inspection 104 was deleted.", refreshed);
                Assert.DoesNotContain("7 Birch Court - Foundation", refreshed);
                // The phone's document for 104 is gone as well, not only its list row.
                Assert.Null(phone.Doc("qqi_104"));
            }
        }

        [Fact]
        public void NriCancelsTheOtherInspectionsOfTheSamplingGroup()
        {
            using (var phone = new Phone())
            {
                var before = Messages().Length;
                // Sorting by ID makes MainListView#1 inspection 101. It gets status NRI with the
                // second reason.
                phone.Refreshed(new[] { "tap hamburgerwhite.png", "tap Sort by ID", "swipe MainListView#1 left", "tap MainListView#1/Cancel/NRI", "wait",
                    "tap Take Signature Photo", "tap NRI", "tap Select Reason", "tap #2", "tap Submit to Office", "wait" });

                Assert.Equal("NRI", (string)Doc(phone, 101)["inspectionStatus"]);
                // The script never touches 103, yet it ends Canceled and complete with its own
                // submit message, so the NRI on 101 reached it.
                Assert.Equal("Canceled", (string)Doc(phone, 103)["inspectionStatus"]);
                Assert.True((bool)Doc(phone, 103)["complete"]);
                Assert.Contains(Messages().Skip(before), m => m.Contains("\"action\":\"submit\"") && m.Contains("\"qqi_Id\":103"));
            }
        }

        [Fact]
        public void ConfirmToRequestCancelsWhatTheOfficeAskedAndTextsTheManager()
        {
            using (var phone = new Phone())
            {
                phone.Refreshed();
                // The office asks for 104 to be canceled. The refresh that starts the Run below
                // delivers the request, and holding the row offers Confirm to Request.
                Office("{'action':'cancel','qqi_Id':104}");
                var sms = Files("sms");

                phone.Run("tap refresh.png", "hold MainListView#1", "tap Confirm to Request", "answer Yes", "wait");

                // After confirmation, 104 is uploaded under its own qqi_104_Cancel prefix instead
                // of qqi_104.
                Assert.Contains("\"qqi_Id\":104", Blob("qqi_104_Cancel/qqi_104.json"));
                Assert.Contains(Files("sms").Except(sms), f => File.ReadAllText(f).Contains("An inspection is canceled: 7 Birch Court - Foundation - Confirm to cancel.  ID=104"));
            }
        }

        [Fact]
        public void TradeSummaryMailReachesTheSmtpSink()
        {
            using (var phone = new Phone())
            {
                // Each received mail is a folder of its own. The folders that already exist are
                // excluded, so Single finds only the new one.
                var mail = Directory.Exists(Received("mail")) ? Directory.GetDirectories(Received("mail")) : new string[0];
                // Email Trade Summary is offered on the submit page that Cancel/NRI opens.
                var output = phone.Refreshed("swipe MainListView#1 left", "tap MainListView#1/Cancel/NRI", "wait", "tap Email Trade Summary", "wait");

                Assert.Contains("ALERT: Trade Summary was successfully sent.", output);
                var kept = Directory.GetDirectories(Received("mail")).Except(mail).Single();
                Assert.Contains("To: inspector1@onyx.example", File.ReadAllText(Path.Combine(kept, "message.eml")));
                Assert.Contains("Trade Summary", File.ReadAllText(Path.Combine(kept, "body.html")));
            }
        }

        [Fact]
        public void AnInspectionThatCannotOpenIsMailedToSupportAsNotProcessed()
        {
            using (var phone = new Phone())
            {
                var mail = Directory.Exists(Received("mail")) ? Directory.GetDirectories(Received("mail")) : new string[0];
                // With the list sorted by ID, row 2 is inspection 103. Tapping it leads to a mail
                // to support rather than an open inspection.
                phone.Refreshed("tap hamburgerwhite.png", "tap Sort by ID", "tap MainListView#2");

                var kept = File.ReadAllText(Path.Combine(Directory.GetDirectories(Received("mail")).Except(mail).Single(), "message.eml"));
                Assert.Contains("To: support@onyx.example", kept);
                Assert.Contains("Subject: Inspection Not Processed:  103 - 14 Oak Lane - Framing", kept);
            }
        }

        [Fact]
        public void CopyToDropboxLandsTheInspectionAndItsFilesInTheDropboxFolder()
        {
            using (var phone = new Phone())
            {
                var dropbox = Path.Combine(phone.DataDir, "dropbox");
                // Puts the Dropbox copy in a folder inside the phone's own data directory. The
                // variable is process-wide and stays set after this test.
                Environment.SetEnvironmentVariable("ONYX_DROPBOX_DIR", dropbox);
                var output = phone.Refreshed("tap hamburgerwhite.png", "tap Sort by ID", "swipe MainListView#1 left", "tap MainListView#1/Cancel/NRI", "wait", "tap Copy to Dropbox", "wait");

                Assert.Contains("ALERT: Successfully copied to Dropbox", output);
                Assert.Contains("\"qqi_Id\":101", File.ReadAllText(Path.Combine(dropbox, "Onyx", "qqi_101", "qqi_101.json")));
                // The copy holds both the inspection JSON and 101's form PDF under Onyx/qqi_101.
                Assert.True(File.Exists(Path.Combine(dropbox, "Onyx", "qqi_101", "form101.pdf")));
            }
        }

        [Fact]
        public void SubmitWithAMandatorySubmitQuestionOpenShowsTheMessageAndSendsNothing()
        {
            using (var phone = new Phone())
            {
                phone.Refreshed();
                // Marks question 10109 mandatory, which the queued answers leave unanswered.
                Office(Answered101.Append("{'action':'updateQuestionProperty','qqi_Id':101,'qqii_Id':10109,'property':'mandatory','type':'boolean','value':true}").ToArray());
                var before = Messages().Length;

                var output = phone.Run(new[] { "tap refresh.png" }.Concat(Phone.Open101)
                    .Concat(new[] { "tap hamburgerblack.png", "tap Submit", "tap Take Signature Photo", "tap Pass", "tap Submit to Office", "wait" }).ToArray());

                Assert.Contains("ALERT: Must answer required questions!", output);
                // After the alert the phone stays on SubmitPage, the document is not complete and
                // the message count is unchanged.
                Assert.Contains("== SubmitPage ==", Phone.Screen(output, "wait"));
                Assert.False((bool)Doc(phone, 101)["complete"]);
                Assert.Equal(before, Messages().Length);
            }
        }

        [Fact]
        public void SignDigitallyStoresTheDrawnSignatureOnTheInspection()
        {
            using (var phone = new Phone())
            {
                // Without "wait", Sign Digitally draws three points on the pad, and Save returns
                // to SubmitPage.
                var output = phone.Refreshed("tap hamburgerwhite.png", "tap Sort by ID", "swipe MainListView#1 left", "tap MainListView#1/Cancel/NRI",
                    "tap Sign Digitally", "draw SignaturePad 10,10 50,80 120,40", "tap Save");

                Assert.Contains("== SubmitPage ==", Phone.Screen(output, "tap Save"));
                // A positive length on inspectorSignature shows that the drawing was stored as an
                // attachment.
                Assert.True((long)Doc(phone, 101)["inspectorSignature"]["length"] > 0);
            }
        }
    }
}
