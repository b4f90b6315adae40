// Stand-in for Twilio's Messages API (api.twilio.com), reached through HTTPS_PROXY: an HTTP CONNECT proxy on
// ONYX_TWILIO_PORT that answers api.twilio.com itself (TLS with the stand-in's certificate) and tunnels any other host.
// POST /2010-04-01/Accounts/{sid}/Messages.json is answered with the created message, kept as <sid>.json in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Onyx.Office
{
    public sealed class TwilioApi : LoopbackServer
    {
        private const string TwilioHost = "api.twilio.com";

        public TwilioApi(int port, X509Certificate2 certificate, string folder)
            : base(port, certificate, folder)
        {
        }

        protected override string Describe(int port) => $"twilio stand-in: proxy on 127.0.0.1:{port}, messages kept in {_folder}";

        protected override void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var head = ReadHead(stream);
                    var target = head.Count > 0 ? head[0].Split(' ') : new string[0];
                    if (target.Length < 2 || target[0] != "CONNECT")
                    {
                        Write(stream, "HTTP/1.1 405 Method Not Allowed\r\nContent-Length: 0\r\n\r\n");
                        return;
                    }

                    var host = target[1].Split(':')[0];
                    if (host != TwilioHost)
                    {
                        Tunnel(stream, host, int.Parse(target[1].Split(':')[1]));
                        return;
                    }

                    Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                    using (var ssl = new SslStream(stream))
                    {
                        ssl.AuthenticateAsServer(_certificate);
                        while (AnswerRequest(ssl))
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write("twilio stand-in: " + ex.Message);
                }
            }
        }

        static void Tunnel(NetworkStream client, string host, int port)
        {
            using (var upstream = new TcpClient(host, port))
            {
                Write(client, "HTTP/1.1 200 Connection established\r\n\r\n");
                var server = upstream.GetStream();
                Task.WaitAny(client.CopyToAsync(server), server.CopyToAsync(client));
            }
        }

        /// <summary>
        /// The Authorization header is never read, so any request is answered. Twilio's API refuses
        /// a request without valid HTTP basic credentials with 401.
        /// </summary>
        bool AnswerRequest(Stream stream)
        {
            var head = ReadHead(stream);
            if (head.Count == 0)
            {
                return false;
            }

            var length = head.Skip(1).Select(h => h.Split(new[] { ':' }, 2))
                .Where(h => h[0].Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                .Select(h => int.Parse(h[1].Trim())).FirstOrDefault();
            var body = new byte[length];
            for (int read = 0; read < length;)
            {
                read += stream.Read(body, read, length - read);
            }

            var request = head[0].Split(' ');
            var match = Regex.Match(request[1], @"^/2010-04-01/Accounts/([^/]+)/Messages\.json$");
            // Only creating a message is served. Every other route, including Twilio's GET of one
            // message or of the message list, gets 404 here.
            if (request[0] != "POST" || !match.Success)
            {
                Log.Write($"twilio stand-in: {request[0]} {request[1]} not served");
                Respond(stream, 404, new JObject { ["code"] = 20404, ["message"] = "The requested resource was not found", ["status"] = 404 });
                return true;
            }

            var form = Encoding.UTF8.GetString(body).Split('&').Where(p => p.Length > 0).Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
            var sid = "SM" + Guid.NewGuid().ToString("N");
            var now = DateTime.UtcNow.ToString("r");
            // A missing To, From or Body becomes null and still gets 201, where Twilio answers
            // 400. The status stays queued and num_segments is 1 whatever the body's length,
            // whereas Twilio moves the status on and counts the segments.
            var message = new JObject
            {
                ["sid"] = sid,
                ["account_sid"] = match.Groups[1].Value,
                ["to"] = form.TryGetValue("To", out var to) ? to : null,
                ["from"] = form.TryGetValue("From", out var from) ? from : null,
                ["body"] = form.TryGetValue("Body", out var text) ? text : null,
                ["status"] = "queued",
                ["direction"] = "outbound-api",
                ["num_segments"] = "1",
                ["api_version"] = "2010-04-01",
                ["date_created"] = now,
                ["date_updated"] = now,
                ["uri"] = $"/2010-04-01/Accounts/{match.Groups[1].Value}/Messages/{sid}.json"
            };
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, sid + ".json"), message.ToString(Formatting.Indented));
            Log.Write($"sms to {message["to"]} kept: {message["body"]}");
            Respond(stream, 201, message);
            return true;
        }

        static void Respond(Stream stream, int status, JObject json)
        {
            var body = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            Write(stream, $"HTTP/1.1 {status} {(status == 201 ? "CREATED" : "NOT FOUND")}\r\nContent-Type: application/json; charset=utf-8\r\n" +
                $"Content-Length: {body.Length}\r\n\r\n");
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        // The request line and headers, read byte by byte so that nothing after the blank line is consumed.
        static List<string> ReadHead(Stream stream)
        {
            var lines = new List<string>();
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == '\n')
                {
                    var text = line.ToString().TrimEnd('\r');
                    if (text.Length == 0)
                    {
                        return lines;
                    }
                    lines.Add(text);
                    line.Clear();
                }
                else
                {
                    line.Append((char)b);
                }
            }
            return new List<string>();
        }

        static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
