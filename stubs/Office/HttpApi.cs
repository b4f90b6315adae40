// Stand-in for the office web API the app calls over HTTP: mobile sign-in and the sampling-group fix.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Onyx.Office
{
    public sealed class HttpApi
    {
        private readonly OfficeData _data;
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _basePath;

        public HttpApi(string officeUrl, OfficeData data)
        {
            _data = data;
            var uri = new Uri(officeUrl);
            _basePath = uri.AbsolutePath.TrimEnd('/');
            _listener.Prefixes.Add($"{uri.Scheme}://{uri.Host}:{uri.Port}/");
        }

        public void Run()
        {
            _listener.Start();
            Log.Write("listening on " + string.Join(", ", _listener.Prefixes));
            while (_listener.IsListening)
            {
                var context = _listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            try
            {
                if (request.HttpMethod == "POST" && IsRoute(path, "/api/mobile/signin"))
                {
                    SignIn(context);
                }
                else if (request.HttpMethod == "POST" && IsRoute(path, "/api/inspection/FixSamplingGroup"))
                {
                    FixSamplingGroup(context);
                }
                else
                {
                    Log.Write($"{request.HttpMethod} {path}: not served by the stand-in");
                    Answer(context, 404, "{}");
                }
            }
            catch (JsonException ex)
            {
                Log.Write($"{request.HttpMethod} {path}: bad request body ({ex.Message})");
                Answer(context, 400, "{}");
            }
            catch (Exception ex)
            {
                Log.Write($"{request.HttpMethod} {path}: {ex.Message}");
                Answer(context, 500, "{}");
            }
        }

        bool IsRoute(string path, string route)
        {
            return string.Equals(path, _basePath + route, StringComparison.OrdinalIgnoreCase);
        }

        // Body {name, Password}; answers the UserInfo of the matching user, or {} (Name null) when none matches.
        void SignIn(HttpListenerContext context)
        {
            var body = ReadBody(context);
            var name = Field(body, "name");
            var user = _data.SignIn(name, Field(body, "Password"));
            Log.Write($"sign-in '{name}': " + (user == null ? "refused" : "accepted"));
            Answer(context, 200, user == null ? "{}" : JsonConvert.SerializeObject(user));
        }

        // Body {name, Password, SamplingGrpId, QqiId}; answers the SamplingGrpInfo of the group from the inspections
        // that carry that samplingGrpId (found through QqiId when SamplingGrpId is 0).
        void FixSamplingGroup(HttpListenerContext context)
        {
            var body = ReadBody(context);
            if (_data.SignIn(Field(body, "name"), Field(body, "Password")) == null)
            {
                Log.Write("FixSamplingGroup: refused (name or password)");
                Answer(context, 401, "{}");
                return;
            }

            long groupId = long.TryParse(Field(body, "SamplingGrpId"), out var g) ? g : 0;
            long qqiId = long.TryParse(Field(body, "QqiId"), out var q) ? q : 0;
            if (groupId <= 0)
            {
                groupId = _data.Inspections.FirstOrDefault(i => i.Id == qqiId)?.SamplingGrpId ?? 0;
            }
            var members = _data.Inspections.Where(i => groupId > 0 && i.SamplingGrpId == groupId).OrderBy(i => i.Id).ToList();
            var testLot = members.FirstOrDefault(i => ((int?)i.Doc["testLotOrder"] ?? 0) == 1) ?? members.FirstOrDefault();

            var info = new JObject
            {
                ["SamplingGrpId"] = testLot == null ? 0 : groupId,
                ["TestLotIKey"] = testLot == null ? 0 : ((long?)testLot.Doc["iKey"] ?? 0),
                ["SamplingGrpName"] = testLot == null ? "" : ((string)testLot.Doc["groupBy"] ?? ""),
                ["SamplingGrp"] = string.Join("|", members.Select(i => i.Id))
            };
            Log.Write($"FixSamplingGroup qqi_Id {qqiId}: group {info["SamplingGrpId"]} [{info["SamplingGrp"]}]");
            Answer(context, 200, info.ToString(Formatting.None));
        }

        static JObject ReadBody(HttpListenerContext context)
        {
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        static string Field(JObject body, string name)
        {
            var token = body.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return token == null || token.Type == JTokenType.Null ? "" : token.ToString();
        }

        static void Answer(HttpListenerContext context, int status, string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
