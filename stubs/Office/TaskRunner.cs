// Stand-in for the office task runner: prepares the Azure blob container and queues, then answers the app's queue messages.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Queues;
using Azure.Storage.Queues.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Onyx.Office
{
    public sealed class OfficeStorage
    {
        private readonly string _connectionString;
        private readonly OfficeData _data;

        public BlobContainerClient Container { get; private set; }

        public OfficeStorage(string connectionString, OfficeData data)
        {
            _connectionString = connectionString;
            _data = data;
            Container = new BlobContainerClient(connectionString, OfficeNames.Container);
        }

        public QueueClient Queue(string name)
        {
            return new QueueClient(_connectionString, name);
        }

        // A fresh office: the container holds only the master data, and the queues it serves are empty.
        public void Prepare()
        {
            Container.CreateIfNotExists();
            foreach (var blob in Container.GetBlobs(BlobTraits.None, BlobStates.None, OfficeNames.DocPrefix, default).ToList())
            {
                Container.DeleteBlobIfExists(blob.Name);
            }
            foreach (var doc in OfficeNames.MasterDataDocs)
            {
                var path = Path.Combine(_data.DataDir, doc + ".json");
                if (File.Exists(path))
                {
                    Container.GetBlobClient(doc + ".json").Upload(path, overwrite: true);
                    Log.Write($"blob {OfficeNames.Container}/{doc}.json uploaded");
                }
            }
            var queues = new[] { OfficeNames.QueueName(OfficeNames.TaskRunnerQueue) }.Concat(_data.Users.Select(u => u.InboxQueue));
            foreach (var name in queues.Distinct())
            {
                var queue = Queue(name);
                queue.CreateIfNotExists();
                queue.ClearMessages();
                Log.Write($"queue {name} ready");
            }
        }

        public void Send(string queueName, JObject message)
        {
            var text = message.ToString(Formatting.None);
            Queue(queueName).SendMessage(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)));
            Log.Write($"sent to {queueName}: {text}");
        }
    }

    public sealed class TaskRunner
    {
        private const int PollMs = 250;
        private const int MaxMessages = 32;

        private readonly OfficeStorage _storage;
        private readonly OfficeData _data;
        private readonly QueueClient _queue;

        public TaskRunner(OfficeStorage storage, OfficeData data)
        {
            _storage = storage;
            _data = data;
            _queue = storage.Queue(OfficeNames.QueueName(OfficeNames.TaskRunnerQueue));
        }

        public void Run()
        {
            Log.Write("task runner polling queue " + _queue.Name);
            while (true)
            {
                try
                {
                    QueueMessage[] messages = _queue.ReceiveMessages(MaxMessages, TimeSpan.FromSeconds(30)).Value;
                    foreach (var message in messages)
                    {
                        Handle(message.MessageText);
                        _queue.DeleteMessage(message.MessageId, message.PopReceipt);
                    }
                    if (messages.Length == 0)
                    {
                        Thread.Sleep(PollMs);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write("task runner: " + ex.Message);
                    Thread.Sleep(2000);
                }
            }
        }

        void Handle(string messageText)
        {
            var text = Decode(messageText);
            JObject message;
            try
            {
                // The app writes single-quoted pseudo-JSON, which JObject.Parse accepts.
                message = JObject.Parse(text);
            }
            catch (JsonReaderException)
            {
                Log.Write("unreadable message deleted: " + text);
                return;
            }

            var action = (string)message["action"];
            try
            {
                switch (action)
                {
                    case "inquire inspections":
                        InquireInspections(message);
                        break;

                    case "copyToDevice":
                        CopyToDevice(message);
                        break;

                    case "sendOpenDoc":
                        SendOpenDoc(message);
                        break;

                    case "submit":
                        Submit(message);
                        break;

                    case "sendToManager":
                        Keep(message);
                        break;

                    case "transferInspectionToOther":
                        TransferInspection(message);
                        break;

                    case "swapInspections":
                        SwapInspections(message);
                        break;

                    case "correctionRequest":
                        // The reviewed inspection goes back to the inspector, not submitted.
                        _storage.Send((string)message["queueName"], new JObject { ["action"] = "reset", ["qqi_Id"] = message["qqi_Id"] });
                        break;

                    default:
                        Log.Write($"'{action}' not handled by the stand-in, deleted: {message.ToString(Formatting.None)}");
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Write($"'{action}' failed: {ex.Message}");
            }
        }

        static string Decode(string messageText)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(messageText));
            }
            catch (FormatException)
            {
                return messageText;
            }
        }

        OfficeUser Inspector(JObject message)
        {
            var inspectorId = (int?)message["inspectorId"];
            var user = _data.Users.FirstOrDefault(u => u.InspectorId == inspectorId);
            if (user == null)
            {
                Log.Write($"{message["action"]}: no user has inspectorId {inspectorId}");
            }
            return user;
        }

        static bool AssignedTo(Inspection inspection, OfficeUser user)
        {
            return string.Equals(inspection.Inspector, user.Name, StringComparison.OrdinalIgnoreCase);
        }

        // Every inspection assigned to the inspector, then the inspector's manager.
        void InquireInspections(JObject message)
        {
            var user = Inspector(message);
            if (user == null)
            {
                return;
            }

            SendInspections(user);

            // The office names the inspector's manager (from the master data's managers).
            var manager = JObject.Parse(File.ReadAllText(Path.Combine(_data.DataDir, "masterdata.json")))["managers"]?
                .FirstOrDefault(m => string.Equals((string)m["email"], user.Manager, StringComparison.OrdinalIgnoreCase));
            if (manager != null)
            {
                _storage.Send(user.InboxQueue, new JObject
                {
                    ["action"] = "setMyManager",
                    ["email"] = manager["email"],
                    ["queueName"] = manager["queueName"],
                    ["phone"] = manager["phone"]
                });
            }
        }

        // "Copy Inspections To This Tablet": the inspections assigned to the inspector, as an inquiry sends them.
        void CopyToDevice(JObject message)
        {
            var user = Inspector(message);
            if (user != null)
            {
                SendInspections(user);
            }
        }

        // Each inspection assigned to the inspector: upload its attachments and its JSON, then tell the inspector's
        // queue to add it (a device that has it already reports a duplicate).
        void SendInspections(OfficeUser user)
        {
            int sent = 0;
            foreach (var inspection in _data.Inspections.Where(i => AssignedTo(i, user)))
            {
                var blob = _storage.Container.GetBlobClient(OfficeNames.InspectionBlob(inspection.Id));
                foreach (var name in inspection.AttachmentNames())
                {
                    var path = _data.FilePath(name);
                    if (File.Exists(path))
                    {
                        _storage.Container.GetBlobClient(OfficeNames.FileBlob(inspection.Id, name)).Upload(path, overwrite: true);
                    }
                    else
                    {
                        Log.Write($"inspection {inspection.Id}: attachment {name} missing from {Path.GetDirectoryName(path)}");
                    }
                }
                blob.Upload(inspection.FilePath, overwrite: true);
                Log.Write($"blob {OfficeNames.Container}/{blob.Name} uploaded");
                _storage.Send(user.InboxQueue, new JObject
                {
                    ["action"] = "add",
                    ["qqi_Id"] = inspection.Id,
                    ["inspector"] = user.Name
                });
                sent++;
            }
            Log.Write($"inspections for {user.Name}: {sent} inspection(s)");
        }

        // "Cleanup Request": of the inspections the device lists, each one the office no longer holds open for the
        // queue's user (received, or not assigned to that user) is removed from the device.
        void SendOpenDoc(JObject message)
        {
            var queueName = (string)message["queueName"];
            var user = _data.Users.FirstOrDefault(u => u.InboxQueue == queueName);
            foreach (var id in ((string)message["list"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(long.Parse))
            {
                var inspection = _data.Inspections.FirstOrDefault(i => i.Id == id);
                if (Directory.Exists(Path.Combine(_data.ReceivedDir, OfficeNames.DocPrefix + id)) || inspection == null || user == null || !AssignedTo(inspection, user))
                {
                    _storage.Send(queueName, new JObject { ["action"] = "remove", ["qqi_Id"] = id });
                }
            }
        }

        // A submitted inspection: keep the message and the blobs the app uploaded (qqi_<id>/...) in the received
        // folder, then tell the inspector's queue that the office received it. The stand-in does not review.
        void Submit(JObject message)
        {
            Keep(message);
            var parameters = (JObject)message["parameters"];
            var qqi_Id = (long)parameters["qqi_Id"];
            var folder = Path.Combine(_data.ReceivedDir, OfficeNames.DocPrefix + qqi_Id);
            Directory.CreateDirectory(folder);
            var prefix = OfficeNames.DocPrefix + qqi_Id + "/";
            foreach (var blob in _storage.Container.GetBlobs(BlobTraits.None, BlobStates.None, prefix, default))
            {
                _storage.Container.GetBlobClient(blob.Name).DownloadTo(Path.Combine(folder, blob.Name.Substring(prefix.Length)));
            }
            Log.Write($"submit of {qqi_Id} kept in {folder}");
            _storage.Send(OfficeNames.QueueName((string)parameters["inspector"]), new JObject
            {
                ["action"] = "officeReceived",
                ["qqi_Id"] = qqi_Id
            });
        }

        // Messages the office acts on by hand (submits, inspections waiting for a manager) are kept, one JSON a line.
        void Keep(JObject message)
        {
            Directory.CreateDirectory(_data.ReceivedDir);
            File.AppendAllText(Path.Combine(_data.ReceivedDir, "messages.jsonl"), message.ToString(Formatting.None) + Environment.NewLine);
        }

        // The inspection the app uploaded goes to the new inspector's queue and leaves the previous one's.
        void TransferInspection(JObject message)
        {
            var qqi_Id = (long)message["qqi_Id"];
            _storage.Send((string)message["newQueueName"], new JObject { ["action"] = "transferTo", ["qqi_Id"] = qqi_Id });
            _storage.Send((string)message["prevQueueName"], new JObject { ["action"] = "remove", ["qqi_Id"] = qqi_Id });
        }

        // The two inspections trade their iKey and name; each learns the other's id.
        void SwapInspections(JObject message)
        {
            foreach (var (me, other) in new[] { ("first", "second"), ("second", "first") })
            {
                _storage.Send((string)message["queueName"], new JObject
                {
                    ["action"] = "swapInspections",
                    ["qqi_Id"] = message[me + "Qqi_Id"],
                    ["swapQqi_Id"] = message[other + "Qqi_Id"],
                    ["iKey"] = message[other + "IKey"],
                    ["InspName"] = message[other + "InspName"]
                });
            }
        }
    }
}
