// Stand-in for the office back-end of Onyx Mobile: settings, the data folder (users, inspections, master data) and start-up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Onyx.Office
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = OfficeSettings.FromEnvironment();
            try
            {
                var data = OfficeData.Load(settings.DataDir);
                Log.Write($"data: {data.Users.Count} user(s), {data.Inspections.Count} inspection(s) from {settings.DataDir}");

                var storage = new OfficeStorage(settings.ConnectionString, data);
                storage.Prepare();

                var runner = new TaskRunner(storage, data);
                new Thread(runner.Run) { IsBackground = true, Name = "task-runner" }.Start();

                if (File.Exists(Path.Combine(settings.TlsDir, "server.pem")))
                {
                    var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(settings.TlsDir, "server.pem"), Path.Combine(settings.TlsDir, "server.key"));
                    new Thread(new MailSink(settings.SmtpPort, certificate, Path.Combine(data.ReceivedDir, "mail")).Run) { IsBackground = true, Name = "smtp" }.Start();
                    new Thread(new TwilioApi(settings.TwilioPort, certificate, Path.Combine(data.ReceivedDir, "sms")).Run) { IsBackground = true, Name = "twilio" }.Start();
                }
                else
                {
                    Log.Write($"no certificate in {settings.TlsDir} (start.sh makes it): no SMTP sink, no Twilio stand-in");
                }

                new HttpApi(settings.OfficeUrl, data).Run();
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("office: " + ex.Message);
                return 1;
            }
        }
    }

    public static class Log
    {
        public static void Write(string line)
        {
            Console.WriteLine($"[office {DateTime.Now:HH:mm:ss}] {line}");
        }
    }

    public sealed class OfficeSettings
    {
        public string OfficeUrl { get; private set; }
        public string ConnectionString { get; private set; }
        public string DataDir { get; private set; }
        public string TlsDir { get; private set; }
        public int SmtpPort { get; private set; }
        public int TwilioPort { get; private set; }

        public static OfficeSettings FromEnvironment()
        {
            return new OfficeSettings
            {
                OfficeUrl = Setting("ONYX_OFFICE_URL", "http://127.0.0.1:5080"),
                ConnectionString = Setting("AZURE_STORAGE_CONNECTION_STRING", "UseDevelopmentStorage=true"),
                DataDir = Setting("ONYX_OFFICE_DATA", Path.Combine(AppContext.BaseDirectory, "data")),
                TlsDir = Setting("ONYX_TLS_DIR", Path.Combine(Path.GetTempPath(), "onyx-tls")),
                SmtpPort = int.Parse(Setting("ONYX_SMTP_PORT", "2525")),
                TwilioPort = int.Parse(Setting("ONYX_TWILIO_PORT", "2543"))
            };
        }

        static string Setting(string name, string defaultValue)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }

    // Names the app uses for its storage (see Questionnaire.Core.Util.Constants and Helpers in src/).
    public static class OfficeNames
    {
        public const string Container = "inspections";
        public const string TaskRunnerQueue = "taskrunner-inspections";
        public const string DocPrefix = "qqi_";
        public static readonly string[] MasterDataDocs = { "masterdata", "inspectors" };

        public static string InspectionBlob(long qqi_Id)
        {
            return $"{DocPrefix}{qqi_Id}/{DocPrefix}{qqi_Id}.json";
        }

        public static string FileBlob(long qqi_Id, string fileName)
        {
            return $"{DocPrefix}{qqi_Id}/{fileName}";
        }

        // The app sends every message through Helpers.GetQueueName, which keeps only lower-case letters and digits.
        public static string QueueName(string name)
        {
            return Regex.Replace(name.ToLower(), @"[^0-9a-z]+", "");
        }
    }

    // The sign-in answer: exactly the UserInfo fields the app reads.
    public sealed class OfficeUser
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public int InspectorId { get; set; }
        public bool IsManager { get; set; }
        public bool IsAdmin { get; set; }
        public string QueueName { get; set; }
        public int GatewayIndex { get; set; }
        // The inspector's manager (an e-mail of the master data's managers): the office names it, the sign-in does not.
        public string Manager { get; set; }

        public bool ShouldSerializeManager()
        {
            return false;
        }

        [JsonIgnore]
        public string InboxQueue
        {
            get { return string.IsNullOrEmpty(QueueName) ? OfficeNames.QueueName(Name) : QueueName; }
        }
    }

    public sealed class Inspection
    {
        public long Id { get; set; }
        public string FilePath { get; set; }
        public JObject Doc { get; set; }

        public string Inspector
        {
            get { return (string)Doc["inspector"] ?? ""; }
        }

        public long SamplingGrpId
        {
            get { return (long?)Doc["samplingGrpId"] ?? 0; }
        }

        // File names ("<id>.<ext>") of the attachments the questions carry in files[].
        public IEnumerable<string> AttachmentNames()
        {
            return Doc["questions"]?.Children()
                .SelectMany(q => q["files"]?.Children() ?? Enumerable.Empty<JToken>())
                .Select(f => (string)f["id"] + "." + (string)f["fileExtension"])
                ?? Enumerable.Empty<string>();
        }
    }

    public sealed class OfficeData
    {
        public string DataDir { get; private set; }
        public string ReceivedDir { get; private set; }
        public List<OfficeUser> Users { get; private set; }
        public List<Inspection> Inspections { get; private set; }

        public static OfficeData Load(string dataDir)
        {
            var data = new OfficeData { DataDir = dataDir, ReceivedDir = Path.Combine(dataDir, "received") };
            data.Users = JsonConvert.DeserializeObject<List<OfficeUser>>(File.ReadAllText(Path.Combine(dataDir, "users.json")));
            data.Inspections = new List<Inspection>();
            foreach (var path in Directory.GetFiles(Path.Combine(dataDir, "inspections"), "*.json").OrderBy(p => p, StringComparer.Ordinal))
            {
                var doc = JObject.Parse(File.ReadAllText(path));
                var id = (long?)doc["qqi_Id"] ?? throw new InvalidDataException(path + " has no qqi_Id");
                data.Inspections.Add(new Inspection { Id = id, FilePath = path, Doc = doc });
            }
            return data;
        }

        public string FilePath(string name)
        {
            return Path.Combine(DataDir, "files", name);
        }

        public OfficeUser SignIn(string name, string password)
        {
            return Users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(u.Password, password, StringComparison.Ordinal));
        }
    }
}
