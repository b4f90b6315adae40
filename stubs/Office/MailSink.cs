// Stand-in for the office's SMTP server: takes the app's mail on ONYX_SMTP_PORT (STARTTLS with the stand-in's
// certificate) and keeps each mail in a folder of its own: message.eml, body.html and its images.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using MimeKit;

namespace Onyx.Office
{
    public sealed class MailSink : LoopbackServer
    {
        private int _count;

        public MailSink(int port, X509Certificate2 certificate, string folder)
            : base(port, certificate, folder)
        {
        }

        protected override string Describe(int port) => $"smtp sink listening on 127.0.0.1:{port} (STARTTLS), mail kept in {_folder}";

        protected override void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    Reply(stream, "220 onyx-office ESMTP");
                    var tls = false;
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var verb = line.Split(' ')[0].ToUpperInvariant();
                        switch (verb)
                        {
                            case "EHLO":
                                Reply(stream, tls ? "250 onyx-office" : "250-onyx-office\r\n250 STARTTLS");
                                break;
                            case "STARTTLS":
                                Reply(stream, "220 ready to start TLS");
                                var ssl = new SslStream(stream);
                                ssl.AuthenticateAsServer(_certificate);
                                stream = ssl;
                                reader = new StreamReader(stream, Encoding.ASCII);
                                tls = true;
                                break;
                            case "DATA":
                                Reply(stream, "354 end with <CRLF>.<CRLF>");
                                var message = new StringBuilder();
                                while ((line = reader.ReadLine()) != null && line != ".")
                                {
                                    message.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                                }
                                Keep(message.ToString());
                                Reply(stream, "250 kept");
                                break;
                            case "QUIT":
                                Reply(stream, "221 bye");
                                return;
                            // Every other command, HELO, MAIL, RCPT and AUTH among them, gets 250
                            // ok without any check, and DATA is taken even when no sender or
                            // recipient came first, whereas an SMTP server as the standard lays
                            // down answers a command out of sequence with an error.
                            default:
                                Reply(stream, "250 ok");
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write("smtp sink: " + ex.Message);
                }
            }
        }

        static void Reply(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        void Keep(string raw)
        {
            var folder = Path.Combine(_folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-") + Interlocked.Increment(ref _count));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "message.eml"), raw);
            var message = MimeMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(raw)));
            File.WriteAllText(Path.Combine(folder, "body.html"), message.HtmlBody ?? message.TextBody ?? "");
            var n = 0;
            foreach (var part in message.BodyParts.OfType<MimePart>().Where(p => p.ContentType.MediaType == "image"))
            {
                var name = part.FileName ?? part.ContentId ?? ("image" + ++n);
                using (var file = File.Create(Path.Combine(folder, Path.GetFileName(name) + (Path.HasExtension(name) ? "" : "." + part.ContentType.MediaSubtype))))
                {
                    part.Content.DecodeTo(file);
                }
            }
            Log.Write($"mail '{message.Subject}' to {message.To} kept in {folder}");
        }
    }
}
