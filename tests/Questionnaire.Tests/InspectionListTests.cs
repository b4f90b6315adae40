using System;
using System.IO;
using System.Linq;
using System.Text;
using Azure.Storage.Queues;
using Xunit;

namespace Questionnaire.Tests
{
    // Needs the office stand-in and Azurite (stubs/Office/start.sh).
    public class InspectionListTests
    {
        [Fact]
        public void RefreshBringsTheInspectorsOpenInspections()
        {
            using (var phone = new Phone())
            {
                var screen = Phone.Screen(phone.Refreshed("show"), "show");

                Assert.Contains("12 Oak Lane - Roof", screen);
                Assert.Contains("14 Oak Lane - Framing", screen);
                Assert.Contains("7 Birch Court - Foundation", screen);
                // The completed inspection stays off the open list.
                Assert.DoesNotContain("48 Elm Street", screen);
                // This reads the local database file itself, so an inspection absent there is not
                // merely hidden but never stored.
                Assert.DoesNotContain("Maple", File.ReadAllText(Path.Combine(phone.DataDir, "inspector1@onyx.example", "questionnaire.cblite2", "db.json")));
            }
        }

        [Fact]
        public void QueueActionsFromTheOfficeChangeTheLocalInspections()
        {
            using (var phone = new Phone())
            {
                phone.Refreshed();
                // The queue name is the inspector's sign-in with its @ and dots dropped, since
                // queue names allow only lowercase letters, digits and hyphens.
                var queue = new QueueClient(Phone.Storage, "inspector1onyxexample");
                foreach (var message in new[] { "{'action':'reviewed','qqi_Id':104}", "{'action':'remove','qqi_Id':103}" })
                {
                    // Messages go in as Base64 of the UTF-8 JSON text.
                    queue.SendMessage(Convert.ToBase64String(Encoding.UTF8.GetBytes(message)));
                }

                var output = phone.Run("tap refresh.png", "tap hamburgerwhite.png", "tap Completed Inspections");

                var refreshed = Phone.Screen(output, "tap refresh.png");
                Assert.Contains("Inspection 104 was successfully processed.", refreshed);
                Assert.Contains("Inspection 103 was deleted.", refreshed);
                // After the reviewed message, the inspection is expected under Completed
                // Inspections.
                Assert.Contains("7 Birch Court - Foundation", Phone.Screen(output, "tap Completed Inspections"));
            }
        }

        [Fact]
        public void CopyInspectionsToThisTabletQueuesTheInspectorsInspections()
        {
            using (var phone = new Phone())
            {
                var queue = new QueueClient(Phone.Storage, "inspector1onyxexample");
                // Clearing the queue first means the peek below sees only the messages that this
                // sign-in and copy send.
                queue.ClearMessages();
                phone.SignIn("tap hamburgerwhite.png", "tap Copy Inspections To This Tablet", "wait");

                // Peek reads messages without removing them, at most 32, which is the Azure limit
                // for one peek.
                var queued = queue.PeekMessages(32).Value.Select(m => Encoding.UTF8.GetString(Convert.FromBase64String(m.MessageText))).ToList();
                foreach (var qqi_Id in new[] { 101, 103, 104 })
                {
                    // Each of the inspector's inspections 101, 103 and 104 must be queued as an
                    // add that carries the inspector.
                    Assert.Contains("{\"action\":\"add\",\"qqi_Id\":" + qqi_Id + ",\"inspector\":\"inspector1@onyx.example\"}", queued);
                }
                // A later refresh lists the copied inspections again.
                var listed = Phone.Screen(phone.Run("tap refresh.png"), "tap refresh.png");
                Assert.Contains("12 Oak Lane - Roof", listed);
                Assert.Contains("7 Birch Court - Foundation", listed);
            }
        }

        [Fact]
        public void MenuSortsAndTogglesOpenAndCompleted()
        {
            using (var phone = new Phone())
            {
                var output = phone.Refreshed("tap hamburgerwhite.png", "tap Sort by ID", "tap hamburgerwhite.png", "tap Sort by Scheduled Date",
                    "tap hamburgerwhite.png", "tap Completed Inspections", "tap hamburgerwhite.png", "tap Exit", "show");

                var byId = Phone.Screen(output, "tap Sort by ID");
                // Row order is checked through the text positions of the ID labels: 101, then 103,
                // then 104.
                Assert.True(byId.IndexOf("Label: 101") < byId.IndexOf("Label: 103") && byId.IndexOf("Label: 103") < byId.IndexOf("Label: 104"));
                var byDate = Phone.Screen(output, "tap Sort by Scheduled Date");
                // Sorting by scheduled date puts 104 ahead of 103, the reverse of ID order.
                Assert.True(byDate.IndexOf("On 2026-03-02") < byDate.IndexOf("On 2026-03-03") && byDate.IndexOf("Label: 104") < byDate.IndexOf("Label: 103"));
                var completed = Phone.Screen(output, "tap Completed Inspections");
                Assert.Contains("48 Elm Street - Final", completed);
                Assert.DoesNotContain("Oak Lane", completed);
                // Exit ends the app's process: no screen follows.
                Assert.DoesNotContain("> show", output);
            }
        }

        [Fact]
        public void MenuEntriesReachTheirJobs()
        {
            using (var phone = new Phone())
            {
                var output = phone.SignIn("tap hamburgerwhite.png", "tap Cleanup Request", "tap hamburgerwhite.png", "tap Replication Status",
                    "tap GatewayListView#1", "tap Start Replication", "wait", "back", "tap hamburgerwhite.png", "tap Login");

                Assert.Contains("ALERT: Information: Cleanup request has been submitted.", Phone.Screen(output, "tap Cleanup Request"));
                // After the wait the replication status reads Stopped, and the master data file
                // must exist under the gateway folder.
                Assert.Contains("activity = Stopped", Phone.Screen(output, "wait"));
                Assert.True(File.Exists(Path.Combine(phone.DataDir, "gateway", "127.0.0.1_4984", "questionnaire", "masterdata.json")));
                // The Login page shows the signed-in inspector.
                Assert.Contains("Label: inspector1@onyx.example", Phone.Screen(output, "tap Login"));
            }
        }

        [Fact]
        public void TappingAnInspectionRecordsItsStartAndRequestsTheSections()
        {
            using (var phone = new Phone())
            {
                var output = phone.Refreshed("tap hamburgerwhite.png", "tap Sort by ID", "tap MainListView#1");

                Assert.Contains("== GridSectionListPage ==", Phone.Screen(output, "tap MainListView#1"));
                var db = File.ReadAllText(Path.Combine(phone.DataDir, "inspector1@onyx.example", "questionnaire.cblite2", "db.json"));
                // Opening an inspection writes an inspectionStarted value into the local database.
                Assert.Contains("inspectionStarted", db);
            }
        }

        [Fact]
        public void InspectionsThatCannotOpenSayWhy()
        {
            using (var phone = new Phone())
            {
                var output = phone.Refreshed("tap hamburgerwhite.png", "tap Sort by ID", "tap MainListView#2", "tap MainListView#3");

                // Rows 2 and 3 in ID order are inspections that refuse to open, each with its own
                // alert.
                Assert.Contains("ALERT: Error!: This inspection is in a sampling group", Phone.Screen(output, "tap MainListView#2"));
                Assert.Contains("ALERT: Error!: The app must be upgraded for this inspection.", Phone.Screen(output, "tap MainListView#3"));
            }
        }

        [Fact]
        public void SwipeAndLongPressReachTheirViewModels()
        {
            using (var phone = new Phone())
            {
                // Each back returns to the list before the next gesture, so every page is reached
                // from the list.
                var output = phone.Refreshed("tap hamburgerwhite.png", "tap Sort by ID", "swipe MainListView#1 left", "tap MainListView#1/Cancel/NRI", "back",
                    "hold MainListView#1", "tap Transfer Inspection To Other", "back", "hold MainListView#1", "tap Text CM ETA");

                Assert.Contains("== SubmitPage ==", Phone.Screen(output, "tap MainListView#1/Cancel/NRI"));
                Assert.Contains("== TransferInspectionPage ==", Phone.Screen(output, "tap Transfer Inspection To Other"));
                Assert.Contains("== TextCMPage ==", Phone.Screen(output, "tap Text CM ETA"));
            }
        }
    }
}
