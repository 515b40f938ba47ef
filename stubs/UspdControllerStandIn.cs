// Stand-in for a USPD data-collection controller (a device; it is not rebuilt here).
// It answers on 127.0.0.1, at a port the caller chooses, both protocols of the Pulsar.USPD clients:
// - JSON-RPC 2.0 (UspdClient over Pulsar.JsonRpc's HttpJsonRpcClient) on any path outside /api/: Login,
//   SetTasks, SetTaskEvent, GetTasks, CancelTasks, GetPlaces, GetResources, GetConnections;
// - REST with a bearer token (UspdClientV2): /api/v1/login, struct, current, archive, events,
//   set_current.
// It holds no data of its own: the test or the try fills Login/Password, Points, Connections and
// Struct; tasks are answered from Points when they are polled.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    /// <summary>
    /// Serves one request at a time on a background thread: paths under /api/ go to Rest and all
    /// others to Rpc. A KeyNotFoundException from an unknown place, device, parameter or route
    /// becomes a 404, and any other exception becomes a 500 carrying its message. Tasks accepted by
    /// SetTasks are kept by id and answered from Points only when GetTasks asks for them, so
    /// changing Points between the two calls changes the reply. Sessions and tasks are touched only
    /// by the serving thread, and sessions are never removed, only left to expire.
    /// </summary>
    public sealed class UspdControllerStandIn : IDisposable
    {
        /// <summary>
        /// Dates in JSON bodies and in REST paths.
        /// </summary>
        private const string BODY_DATE = "dd.MM.yyyy HH:mm:ss";
        private const string PATH_DATE = "dd.MM.yyyyTHH:mm:ss";

        /// <summary>
        /// One value of a parameter; Archive is 0 for a current value, else the archive type as the
        /// request names it (JSON-RPC TypeArh, REST archive_type).
        /// </summary>
        public sealed class Reading
        {
            public DateTime Time;
            public string Value;
            public string Type = "double";
            public int Quality;
            public int Archive;
        }

        public sealed class JournalEntry
        {
            public DateTime Start;
            public DateTime End;
            public byte[] Data;
        }

        /// <summary>
        /// A place (key: its Plc_address, JSON-RPC) or a device (key: its GUID, REST).
        /// </summary>
        public sealed class Point
        {
            public string Name;
            public Dictionary<string, string> Properties = new Dictionary<string, string>();
            public Dictionary<string, List<Reading>> Parameters = new Dictionary<string, List<Reading>>();
            public Dictionary<int, List<JournalEntry>> Journals = new Dictionary<int, List<JournalEntry>>();
        }

        public string Login = "admin";
        public string Password = "admin";
        public TimeSpan SessionLifetime = TimeSpan.FromHours(1);
        public readonly Dictionary<string, Point> Points = new Dictionary<string, Point>();
        /// <summary>
        /// Result of GetConnections ({"Connection":[...]}).
        /// </summary>
        public JToken Connections = JObject.Parse("{\"Connection\":[]}");
        /// <summary>
        /// Text of /api/v1/struct, sent as it is.
        /// </summary>
        public string Struct = "{}";

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, DateTime> sessions = new Dictionary<string, DateTime>();
        private readonly Dictionary<int, JObject> tasks = new Dictionary<int, JObject>();
        private int lastTaskId;

        public UspdControllerStandIn(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                int status = 200;
                string answer;
                try
                {
                    if (context.Request.Url.AbsolutePath.StartsWith("/api/"))
                        answer = Rest(context.Request, body, ref status);
                    else
                        answer = Rpc(body).ToString(Formatting.None);
                }
                catch (KeyNotFoundException)
                {
                    status = 404;
                    answer = "Not found";
                }
                catch (Exception ex)
                {
                    status = 500;
                    answer = ex.Message;
                }
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = status == 200 ? "application/json" : "text/plain";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private string NewSession()
        {
            var id = Guid.NewGuid().ToString("N");
            sessions[id] = DateTime.Now + SessionLifetime;
            return id;
        }

        private bool IsSession(string id)
        {
            DateTime until;
            return id != null && sessions.TryGetValue(id, out until) && until > DateTime.Now;
        }

        private static DateTime Date(string text, string format)
        {
            return DateTime.ParseExact(text, format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The latest current value, or the archive values of the given type within the period.
        /// </summary>
        private static IEnumerable<Reading> Select(Point point, string name, int archive, DateTime from, DateTime to)
        {
            var list = point.Parameters[name].Where(r => r.Archive == archive);
            if (archive == 0)
                return list.OrderByDescending(r => r.Time).Take(1);
            return list.Where(r => r.Time >= from && r.Time <= to).OrderBy(r => r.Time);
        }

        private static JObject ToJson(Reading r, bool rest)
        {
            return new JObject(
                new JProperty(rest ? "date_time" : "DateTime", r.Time.ToString(BODY_DATE, CultureInfo.InvariantCulture)),
                new JProperty(rest ? "value" : "Value", r.Value),
                new JProperty(rest ? "type_value" : "TypeValue", r.Type),
                new JProperty(rest ? "quality" : "Quality", r.Quality));
        }

        private static JObject ToJson(JournalEntry e, bool rest)
        {
            return new JObject(
                new JProperty(rest ? "time_start" : "TimeStart", e.Start.ToString(BODY_DATE, CultureInfo.InvariantCulture)),
                new JProperty(rest ? "time_end" : "TimeEnd", e.End.ToString(BODY_DATE, CultureInfo.InvariantCulture)),
                new JProperty(rest ? "data" : "Value", new JArray(e.Data.Select(b => (int)b))));
        }

        private static IEnumerable<JournalEntry> Journal(Point point, int number, DateTime from)
        {
            List<JournalEntry> list;
            if (!point.Journals.TryGetValue(number, out list))
                return Enumerable.Empty<JournalEntry>();
            return list.Where(e => e.Start >= from).OrderBy(e => e.Start);
        }

        #region JSON-RPC
        private static JObject RpcAnswer(JToken id, string name, JToken value)
        {
            return new JObject(new JProperty("jsonrpc", "2.0"), new JProperty("id", id), new JProperty(name, value));
        }

        private static JObject RpcError(JToken id, int code, string message)
        {
            return RpcAnswer(id, "error", new JObject(new JProperty("code", code), new JProperty("message", message)));
        }

        private static readonly string[] Methods =
            { "SetTasks", "SetTaskEvent", "GetTasks", "CancelTasks", "GetPlaces", "GetResources", "GetConnections" };

        private JObject Rpc(string body)
        {
            JObject request;
            try
            {
                request = JObject.Parse(body);
            }
            catch (JsonException)
            {
                // A body that is a JSON array, as a JSON-RPC 2.0 batch is, also fails
                // JObject.Parse and gets this Parse error, where JSON-RPC 2.0 answers a batch with
                // an array of replies.
                return RpcError(null, -32700, "Parse error");
            }
            // A request without an id is still answered, with id null, whereas JSON-RPC 2.0 sends
            // no reply to such a notification.
            var id = request["id"];
            var ps = (request["params"] ?? new JArray()).Children<JObject>().ToList();
            // The session, when the client has one, comes first in params.
            string session = ps.Count > 0 ? (string)ps[0]["SessionId"] : null;
            if (session != null)
                ps.RemoveAt(0);
            string method = (string)request["method"];
            if (method == "Login")
            {
                // Login is case insensitive, the password is not.
                bool ok = ps.Count == 1 && string.Equals((string)ps[0]["Login"], Login, StringComparison.OrdinalIgnoreCase) &&
                          (string)ps[0]["Password"] == Password;
                var info = new JObject(new JProperty("Status", ok ? 0 : 1));
                if (ok)
                    info["SessionId"] = NewSession();
                return RpcAnswer(id, "result", new JArray(info));
            }
            // A request with no method arrives here as null and gets -32601, where JSON-RPC 2.0
            // answers a request object without a method with -32600 Invalid Request; the jsonrpc
            // member is not checked at all.
            if (!Methods.Contains(method))
                return RpcError(id, -32601, "Method not found");
            if (!IsSession(session))
                return RpcError(id, -32000, "Session not found");
            var places = ps.Where(p => p["Plc_address"] != null && Points.ContainsKey((string)p["Plc_address"]));
            var ids = ps.Where(p => p["Task_id"] != null).SelectMany(p => p["Task_id"].Values<int>());
            switch (method)
            {
                case "SetTasks":
                case "SetTaskEvent":
                    return RpcAnswer(id, "result", new JArray(ps.Select(SetTask)));
                case "GetTasks":
                    return RpcAnswer(id, "result", new JArray(ids.Select(GetTask)));
                case "CancelTasks":
                    return RpcAnswer(id, "result", new JArray(ids.Select(i => tasks.Remove(i) ? 0 : 1)));
                case "GetPlaces":
                    return RpcAnswer(id, "result", new JArray(places.Select(GetPlace)));
                case "GetResources":
                    return RpcAnswer(id, "result", new JArray(places.SelectMany(p => Points[(string)p["Plc_address"]].Parameters.Keys)
                        .Distinct().Select(k => new JObject(new JProperty("ParameterType", k)))));
                default:
                    return RpcAnswer(id, "result", Connections);
            }
        }

        /// <summary>
        /// Status 0 and a new id, or 1 (place or parameter unknown), or 2 (a task type not served:
        /// writing).
        /// </summary>
        private JObject SetTask(JObject p)
        {
            Point point;
            int status = 0;
            bool journal = p["TypeTask"] == null;
            if (!Points.TryGetValue((string)p["Plc_address"] ?? "", out point) ||
                !journal && p["Options"].Values<string>().Any(n => !point.Parameters.ContainsKey(n)))
                status = 1;
            else if (!journal && (int)p["TypeTask"] > 3)
                status = 2;
            int taskId = 0;
            if (status == 0)
            {
                taskId = ++lastTaskId;
                tasks[taskId] = p;
            }
            return new JObject(new JProperty("Status", status), new JProperty("Id", taskId));
        }

        /// <summary>
        /// Status 1 for an unknown id; else the values and 2 for a periodic task (it stays), 0 for
        /// a single one.
        /// </summary>
        private JObject GetTask(int taskId)
        {
            JObject p;
            if (!tasks.TryGetValue(taskId, out p))
                return new JObject(new JProperty("Id", taskId), new JProperty("Status", 1));
            var point = Points[(string)p["Plc_address"]];
            JArray res;
            if (p["TypeTask"] == null)
            {
                var from = Date((string)p["DateStart"], BODY_DATE);
                res = new JArray(p["Options2"].Values<int>().SelectMany(j => Journal(point, j, from))
                    .Take((int)p["Count"]).Select(e => ToJson(e, false)));
            }
            else
            {
                int archive = (int)p["TypeTask"] == 1 ? 0 : (int)p["TypeArh"];
                var from = archive == 0 ? DateTime.MinValue : Date((string)p["DateStart"], BODY_DATE);
                var to = archive == 0 ? DateTime.MaxValue : Date((string)p["DateEnd"], BODY_DATE);
                res = new JArray(p["Options"].Values<string>().SelectMany(n => Select(point, n, archive, from, to))
                    .Select(r => ToJson(r, false)));
            }
            int status = (int?)p["Period"] > 0 ? 2 : 0;
            return new JObject(new JProperty("Id", taskId), new JProperty("Status", status), new JProperty("Res", res));
        }

        private JObject GetPlace(JObject p)
        {
            string address = (string)p["Plc_address"];
            var point = Points[address];
            var options = p["Options"] == null ? new string[0] : p["Options"].Values<string>().ToArray();
            var place = new JObject(new JProperty("Name", point.Name ?? address));
            if (options.Contains("Properties") || options.Contains("Full"))
                place["Properties"] = new JArray(point.Properties.Select(kv => new JObject(
                    new JProperty("Name", kv.Key), new JProperty("TypeValue", "string"), new JProperty("Value", kv.Value))));
            if (options.Contains("ParameterTypes") || options.Contains("Full"))
                place["PropertyTypes"] = new JArray(point.Parameters.Keys.Select(k => new JObject(new JProperty("ParameterType", k))));
            return place;
        }
        #endregion

        #region REST
        private string Rest(HttpListenerRequest request, string body, ref int status)
        {
            var path = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            string route = path.Length > 2 && path[1] == "v1" ? path[2] : "";
            if (route == "login" && request.HttpMethod == "POST")
            {
                var login = JObject.Parse(body);
                if ((string)login["username"] != Login || (string)login["password"] != Password)
                {
                    // Neither this 401 nor the one below sends the WWW-Authenticate header that
                    // HTTP requires on every 401 response.
                    status = 401;
                    return "Unauthorized";
                }
                return new JObject(new JProperty("session", NewSession())).ToString(Formatting.None);
            }
            string auth = request.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Bearer ") || !IsSession(auth.Substring(7)))
            {
                status = 401;
                return "Unauthorized";
            }
            switch (route)
            {
                case "struct":
                    if (request.HttpMethod == "GET")
                        return Struct;
                    break;
                case "current":
                    // current/{device}/{p1,p2}
                    var point = Points[path[3]];
                    return new JArray(path[4].Split(',').SelectMany(n => Select(point, n, 0, DateTime.MinValue, DateTime.MaxValue))
                        .Select(r => ToJson(r, true))).ToString(Formatting.None);
                case "archive":
                    // archive/{type}/{device}/{parameter}/{start}/{end}
                    var readings = Select(Points[path[4]], path[5], int.Parse(path[3]), Date(path[6], PATH_DATE), Date(path[7], PATH_DATE));
                    return new JObject(new JProperty("Status", 1),
                        new JProperty("Res", new JArray(readings.Select(r => ToJson(r, true))))).ToString(Formatting.None);
                case "events":
                    // events/{device}/{journal}/{start}
                    var entries = Journal(Points[path[3]], int.Parse(path[4]), Date(path[5], PATH_DATE));
                    return new JObject(new JProperty("status", 1),
                        new JProperty("res", new JArray(entries.Select(e => ToJson(e, true))))).ToString(Formatting.None);
                case "set_current":
                    // set_current/{device}/{parameter}, body {"value","type_value"}: becomes the current value
                    var value = JObject.Parse(body);
                    var reading = new Reading { Time = DateTime.Now, Value = (string)value["value"], Type = (string)value["type_value"] };
                    Points[path[3]].Parameters[path[4]].Add(reading);
                    return ToJson(reading, true).ToString(Formatting.None);
            }
            status = 404;
            return "Not found";
        }
        #endregion
    }
}
