/*
 * Drives the inspection app end to end by handing a Phone scripted steps ("tap", "hold", "type",
 * "answer", "wait", "back", "show"), then checks three things: the screen printed after a chosen
 * step, the documents the app stored, and traffic on the storage queues. Each test keeps its Phone
 * inside a using block, so nothing outlives the test. Messages the office would send are queued
 * with Tell before the app is run again. The app acts on them only after a later "tap refresh.png"
 * step. Where a test calls Run after Refreshed, the second run reuses the same data, so it sees
 * what the first stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Azure.Storage.Queues;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Questionnaire.Tests
{
    // Transfer, swap, text CM, maintenance, replication, the sampling-group tools and About, from the inspection list.
    // Needs the office stand-in and Azurite (stubs/Office/start.sh).
    public class InspectionToolsTests
    {
        // A message from the office to the inspector's queue, as its task runner sends them.
        static void Tell(string message)
        {
            // The message is sent as Base64 of its UTF-8 bytes, the same form the transfer test
            // decodes from the manager's queue.
            new QueueClient(Phone.Storage, "inspector1onyxexample").SendMessage(Convert.ToBase64String(Encoding.UTF8.GetBytes(message)));
        }

        [Fact]
        public void TransferGoesToTheChosenInspectorAndLeavesThisList()
        {
            using (var phone = new Phone())
            {
                // The first "tap Accept Transfer" comes before any inspector row is picked. The
                // "show" step then captures the page that is still open, and only the second
                // accept, after picking row 2, submits.
                var output = phone.Refreshed("tap hamburgerwhite.png", "tap Maintenance", "tap Update Inspector List", "back",
                    "tap hamburgerwhite.png", "tap Sort by ID", "hold MainListView#1", "tap Transfer Inspection To Other",
                    "tap Accept Transfer", "show", "tap MainListView#2", "tap Accept Transfer", "wait", "tap refresh.png");

                // The transfer page must still be up after the accept with nothing chosen, and it
                // must list the manager's contact row.
                var unchosen = Phone.Screen(output, "show");
                Assert.Contains("== TransferInspectionPage ==", unchosen);
                Assert.Contains("Label: Morgan Manager | Label: +15555550102", unchosen);
                Assert.Contains("Transfer inspection has been submitted.", Phone.Screen(output, "tap Accept Transfer"));
                // After the refresh, the transferred inspection must be gone from both the list
                // and the local database.
                Assert.DoesNotContain("12 Oak Lane - Roof", Phone.Screen(output, "tap refresh.png"));
                Assert.Null(phone.Doc("qqi_101"));
                // Up to 32 messages are read from the manager's queue, and each is deleted before
                // the assertion runs. That way a failing check still leaves the queue empty for
                // the next test.
                var managerQueue = new QueueClient(Phone.Storage, "manager1onyxexample");
                var toManager = managerQueue.ReceiveMessages(32).Value;
                foreach (var message in toManager)
                {
                    managerQueue.DeleteMessage(message.MessageId, message.PopReceipt);
                }
                // Exactly this compact JSON must appear, naming inspection 101 with the transferTo
                // action.
                Assert.Contains(toManager, m => Encoding.UTF8.GetString(Convert.FromBase64String(m.MessageText)) == "{\"action\":\"transferTo\",\"qqi_Id\":101}");
            }
        }

        [Fact]
        public void SwapOffersTheSameRecipeAndTheOfficeSwapsBoth()
        {
            using (var phone = new Phone())
            {
                var output = phone.Refreshed("tap hamburgerwhite.png", "tap Sort by ID", "wait", "hold MainListView#1", "tap Swap Inspections",
                    "tap MainListView#2", "tap Swap The Inspection", "wait", "tap refresh.png");

                // The swap choices list other inspections, 103 and 104, but never the held one
                // (101) itself.
                var choices = Phone.Screen(output, "tap Swap Inspections");
                Assert.Contains("Label: 14 Oak Lane - Framing | Label: ID: | Label: 103", choices);
                Assert.Contains("Label: 7 Birch Court - Foundation | Label: ID: | Label: 104", choices);
                Assert.DoesNotContain("Label: 101", choices);
                Assert.Contains("7 Birch Court - Foundation (swapped with 104)", Phone.Screen(output, "tap refresh.png"));
                // After the swap, 101 carries 104's key, and 104 takes 101's name and records 101
                // as its swap partner.
                Assert.Equal(5104, (long)phone.Doc("qqi_101")["iKey"]);
                Assert.Equal("12 Oak Lane - Roof", (string)phone.Doc("qqi_104")["name"]);
                Assert.Equal(101, (long)phone.Doc("qqi_104")["swapQqi_Id"]);
            }
        }

        [Fact]
        public void TextCMEtaIsSentThroughTwilio()
        {
            // Twilio is the office stand-in's (HTTPS_PROXY and SSL_CERT_FILE as the README's start steps set them).
            using (var phone = new Phone())
            {
                // The typed number replaces the one the page filled in, so the check below sees
                // both the prefilled value and the text built from the inspection's name.
                var output = phone.Refreshed("tap hamburgerwhite.png", "tap Sort by ID", "hold MainListView#1", "tap Text CM ETA",
                    "type CM Cell Phone To Text +15555550199", "tap Send Text");

                var page = Phone.Screen(output, "tap Text CM ETA");
                Assert.Contains("Entry : +15555550150", page);
                Assert.Contains("Your inspector is in route to 12 Oak Lane - Roof.", page);
                // A successful send shows the alert and returns to the project list.
                var sent = Phone.Screen(output, "tap Send Text");
                Assert.Contains("ALERT: Information!: Message sent to CM via Twillio.", sent);
                Assert.Contains("== ProjectPage ==", sent);
            }
        }

        [Fact]
        public void MaintenanceUpdatesMasterDataAndSavesThePreferences()
        {
            using (var phone = new Phone())
            {
                // This test only signs in, with no refresh first. The two text sizes are typed in
                // and the two camera switches each flipped once.
                var output = phone.SignIn("tap hamburgerwhite.png", "tap Maintenance", "tap Update Master Data", "tap Update Inspector List",
                    "type TextSizeEntry 20", "type RowHeightEntry 30", "tap LandscapeLeftSwitch", "tap PortraitSwitch");

                Assert.Contains("ALERT: Successfully update Master Data document!", Phone.Screen(output, "tap Update Inspector List"));
                // The master data document must hold two inspectors after the update.
                Assert.Equal(2, phone.Doc("inspectors")["inspectors"].Count());
                // The second argument selects the per-device user database instead of the
                // inspector's one. The numbers are read back as doubles.
                var user = phone.Doc("userinfo", "userinfo.cblite2");
                Assert.Equal(20, (double)user["textFontSize"]);
                Assert.Equal(30, (double)user["rowHeight"]);
                Assert.True((bool)user["adjustCameraLandscapeLeft"]);
                Assert.False((bool)user["adjustCameraPortrait"]);
            }
        }

        [Fact]
        public void ChooseMyManagerSavesTheManagersMailQueueAndPhoneToTheUser()
        {
            using (var phone = new Phone())
            {
                var output = phone.SignIn("tap hamburgerwhite.png", "tap Maintenance", "tap Choose My Manager", "tap #1");

                // The manager list shows each entry with its row number, and the "tap #1" step
                // picks that first row.
                Assert.Contains("#1 Label: manager1@onyx.example", Phone.Screen(output, "tap Choose My Manager"));
                var maintenance = Phone.Screen(output, "tap #1");
                Assert.Contains("== Maintenance ==", maintenance);
                Assert.Contains("Label: manager1@onyx.example", maintenance);
                Assert.Contains("Label: +15555550102", maintenance);
                // The pick stores three values on the user record, not just one: the manager's
                // mail, the queue name derived from it, and the phone number.
                var user = phone.Doc("userinfo", "userinfo.cblite2");
                Assert.Equal("manager1@onyx.example", (string)user["managerEmail"]);
                Assert.Equal("manager1onyxexample", (string)user["managerQueue"]);
                Assert.Equal("+15555550102", (string)user["managerPhone"]);
            }
        }

        [Fact]
        public void ReplicationPullsTheDeleteListKeepsAzureDocsBackAndMaintenanceDeletes()
        {
            using (var phone = new Phone())
            {
                // This folder sits under the phone's data directory and is keyed by gateway host,
                // port and database. Documents pushed by replication land there as JSON files.
                var gateway = Path.Combine(phone.DataDir, "gateway", "127.0.0.1_4984", "questionnaire");
                Directory.CreateDirectory(gateway);
                // The file name has "@" written as "%40", while the document id inside keeps the
                // plain "@". Its list asks for inspection 102 to be deleted.
                File.WriteAllText(Path.Combine(gateway, "gw_inspector1%40onyx.example.json"),
                    "{\"_id\":\"gw_inspector1@onyx.example\",\"_rev\":\"1-office\",\"docToDelete\":[102]}");

                var output = phone.Refreshed("tap hamburgerwhite.png", "tap Replication Status", "tap GatewayListView#1", "tap Start Replication",
                    "wait", "back", "tap hamburgerwhite.png", "tap Maintenance", "tap Delete Inactive Documents");

                // Replication pulls the delete list, and Maintenance then removes exactly one
                // document, 102, while 101 stays.
                Assert.Contains("Successfully deleted 1 documents!", Phone.Screen(output, "tap Delete Inactive Documents"));
                Assert.Null(phone.Doc("qqi_102"));
                Assert.NotNull(phone.Doc("qqi_101"));
                // Master data reaches the gateway folder, but the inspection document 101 does
                // not.
                Assert.True(File.Exists(Path.Combine(gateway, "masterdata.json")));
                Assert.False(File.Exists(Path.Combine(gateway, "qqi_101.json")));
            }
        }

        [Fact]
        public void TestLotMovesAndFixSamplingGroupTakesTheOfficesGroup()
        {
            using (var phone = new Phone())
            {
                // Holding row 2 and setting it as the test lot turns 14 Oak Lane into Test Lot 1,
                // while 12 Oak Lane stays a Sample.
                var moved = Phone.Screen(phone.Refreshed("tap hamburgerwhite.png", "tap Sort by ID", "hold MainListView#2", "tap Set Sampling Test Lot"),
                    "tap Set Sampling Test Lot");
                Assert.Contains("Label: 12 Oak Lane - Roof | Label: Sample", moved);
                Assert.Contains("Label: 14 Oak Lane - Framing | Label: Test Lot 1", moved);

                // After a restart the office still takes the signed-in inspector's stored password.
                var output = phone.Run("tap hamburgerwhite.png", "tap Sort by ID", "hold MainListView#1", "tap Set Next Sample", "answer Fix",
                    "hold MainListView#1", "tap Reset To Sample Lot");
                // Since no test lot has failed yet, Set Next Sample asks for confirmation.
                // Answering "Fix" puts 103 back to order 0.
                Assert.Contains("DIALOG confirm: : The first test sampling inspection is not failed.", Phone.Screen(output, "tap Set Next Sample"));
                Assert.Equal(0, (int)phone.Doc("qqi_103")["testLotOrder"]);
                // Reset To Sample Lot puts 101 back to a plain sample with order 0.
                Assert.Contains("Label: 12 Oak Lane - Roof | Label: Sample", Phone.Screen(output, "tap Reset To Sample Lot"));
                Assert.Equal(0, (int)phone.Doc("qqi_101")["testLotOrder"]);
            }
        }

        [Fact]
        public void NextSampleFollowsAFailedTestLot()
        {
            using (var phone = new Phone())
            {
                phone.Refreshed();
                // Marking 101 as failed through the office queue is what lets Set Next Sample move
                // 103 to the second test lot.
                Tell("{'action':'updateProperty','qqi_Id':101,'property':'inspectionStatus','type':'string','value':'Fail'}");

                var output = phone.Run("tap refresh.png", "tap hamburgerwhite.png", "tap Sort by ID", "hold MainListView#2", "tap Set Next Sample");

                Assert.Contains("Label: 14 Oak Lane - Framing | Label: Test Lot 2", Phone.Screen(output, "tap Set Next Sample"));
                var sample = phone.Doc("qqi_103");
                // As the next sample, 103 is placed at order 2, and every one of its questions is
                // set to N/A.
                Assert.Equal(2, (int)sample["testLotOrder"]);
                Assert.All(sample["questions"], q => Assert.True((bool)q["na"]));
            }
        }

        [Fact]
        public void AutoPassNeedsAPassedTestLotAndAutoFailAFailedSecondSample()
        {
            using (var phone = new Phone())
            {
                phone.Refreshed();
                // Marking 101 as passed makes Auto Fail refuse and Auto Pass succeed. The refusal
                // dialog is dismissed with "Close".
                Tell("{'action':'updateProperty','qqi_Id':101,'property':'inspectionStatus','type':'string','value':'Pass'}");

                var output = phone.Run("tap refresh.png", "tap hamburgerwhite.png", "tap Sort by ID", "hold MainListView#2", "tap Auto Fail Sample",
                    "answer Close", "hold MainListView#2", "tap Auto Pass Sample");

                Assert.Contains("Neither second nor third test sampling inspection failed.", Phone.Screen(output, "tap Auto Fail Sample"));
                var sample = phone.Doc("qqi_103");
                // Auto Pass marks 103 as passed and records the signed-in inspector as its
                // submitter.
                Assert.Equal("Pass", (string)sample["inspectionStatus"]);
                Assert.Equal("inspector1@onyx.example", (string)sample["submitter"]);
            }
        }

        [Fact]
        public void CorrectionRequestBringsAReviewedInspectionBack()
        {
            using (var phone = new Phone())
            {
                // The request starts from the completed list, then the test refreshes and switches
                // to the open list to find the inspection again.
                var output = phone.Refreshed("tap hamburgerwhite.png", "tap Completed Inspections", "hold MainListView#1", "tap Correction Request",
                    "wait", "tap refresh.png", "tap hamburgerwhite.png", "tap Open Inspections");

                Assert.Contains("Correct request has been submitted.", Phone.Screen(output, "tap Correction Request"));
                Assert.Contains("48 Elm Street - Final", Phone.Screen(output, "tap Open Inspections"));
                // The correction request moves 102 back to In Progress.
                Assert.Equal("In Progress", (string)phone.Doc("qqi_102")["status"]);
            }
        }

        [Fact]
        public void AboutIsOnTheMainMenu()
        {
            using (var phone = new Phone())
            {
                var output = phone.SignIn("tap hamburgerwhite.png", "tap About", "tap Learn more");

                var about = Phone.Screen(output, "tap About");
                Assert.Contains("== About ==", about);
                Assert.Contains("Label: AppName 1.0", about);
                // "Learn more" goes through Launcher.OpenAsync, which prints "Open: " followed by
                // the URI.
                Assert.Contains("Open: https://xamarin.com/platform", Phone.Screen(output, "tap Learn more"));
            }
        }
    }
}
