using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Questionnaire.Tests
{
    // A fresh phone: the console host in its own process (the app keeps singletons, as on a device), with its own
    // device storage, driven by typed commands.
    public sealed class Phone : IDisposable
    {
        // Azure Storage as the app and the office see it (AZURE_STORAGE_CONNECTION_STRING, else Azurite on its default ports).
        public static readonly string Storage = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AZURE_STORAGE_CONNECTION_STRING"))
            ? "UseDevelopmentStorage=true" : Environment.GetEnvironmentVariable("AZURE_STORAGE_CONNECTION_STRING");

        /// <summary>
        /// There is one directory per phone, deleted by Dispose. Every Run of this phone shares it,
        /// so data survives restarts.
        /// </summary>
        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "onyx-test-" + Guid.NewGuid().ToString("N"));

        public string OfficeUrl { get; set; }

        public string Run(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["ONYX_DATA_DIR"] = DataDir;
            start.Environment["ONYX_GATEWAY_DIR"] = Path.Combine(DataDir, "gateway");
            if (OfficeUrl != null)
            {
                start.Environment["ONYX_OFFICE_URL"] = OfficeUrl;
            }
            using (var process = Process.Start(start))
            {
                // stderr is read in the background while stdout is read to the end. Reading one
                // stream to the end while the other fills its pipe could stall both processes.
                var error = process.StandardError.ReadToEndAsync();
                // All commands are sent at once, followed by "quit" so that the app exits and
                // stdout closes.
                process.StandardInput.WriteLine(string.Join("\n", commands));
                process.StandardInput.WriteLine("quit");
                var output = process.StandardOutput.ReadToEnd();
                // The wait is at most two minutes (120000 ms). The output is complete by then
                // anyway, because stdout was read to its end.
                process.WaitForExit(120000);
                return output + error.Result;
            }
        }

        public string SignIn(params string[] then)
        {
            var commands = new[] { "type Username inspector1@onyx.example", "type Password secret1", "tap Login" };
            return Run(Concat(commands, then));
        }

        // Signed in, with the office's inspections fetched: the first refresh asks the office, the second collects its
        // answers from the inspector's queue.
        public string Refreshed(params string[] then)
        {
            return SignIn(Concat(new[] { "tap refresh.png", "wait", "tap refresh.png" }, then));
        }

        // Inspection 101 (stubs/Office/data), opened from the list sorted by ID.
        public static readonly string[] Open101 = { "tap hamburgerwhite.png", "tap Sort by ID", "tap MainListView#1" };

        public static string[] Then101(params string[] commands)
        {
            return Concat(Open101, commands);
        }

        // A document's body as this phone's database holds it (null when it is not there).
        public JToken Doc(string id, string database = "inspector1@onyx.example/questionnaire.cblite2")
        {
            // db.json maps each id to its document under "body". "?[" returns null for an id that
            // is not there.
            return JObject.Parse(File.ReadAllText(Path.Combine(DataDir, database, "db.json")))["docs"][id]?["body"];
        }

        public JToken Question(long qqii_Id)
        {
            // This looks only at inspection 101's questions. First throws when no question has the
            // given qqii_Id.
            return Doc("qqi_101")["questions"].First(q => (long)q["qqii_Id"] == qqii_Id);
        }

        public static string Screen(string output, string command)
        {
            // The search finds the last echo of the command, so a repeated command yields its
            // final screen, up to the next prompt.
            var at = output.LastIndexOf("> " + command);
            var end = output.IndexOf("\n> ", at + 1);
            return end < 0 ? output.Substring(at) : output.Substring(at, end - at);
        }

        static string[] Concat(string[] a, string[] b)
        {
            var all = new string[a.Length + b.Length];
            a.CopyTo(all, 0);
            b.CopyTo(all, a.Length);
            return all;
        }

        public void Dispose()
        {
            if (Directory.Exists(DataDir))
            {
                Directory.Delete(DataDir, true);
            }
        }
    }
}
