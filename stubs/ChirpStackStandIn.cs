// Stand-in ChirpStack network server for tests and tries on 127.0.0.1 (HttpListener): the REST calls of
// Pulsar.LoraRpc.LoraClient - login (token for Login/Password), applications by name, devices of an
// application, a device's downlink queue (append, list). It answers only from the data given to it.
// It is not part of the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class ChirpStackStandIn : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private const string Token = "stand-in-token";
        public string Login = "admin", Password = "admin";
        /// <summary>Приложения: имя -> номер</summary>
        public readonly Dictionary<string, int> Applications = new Dictionary<string, int>();
        /// <summary>Устройства приложений: номер приложения -> (DevEUI -> имя)</summary>
        public readonly Dictionary<int, Dictionary<string, string>> Devices = new Dictionary<int, Dictionary<string, string>>();
        /// <summary>Очереди downlink: DevEUI -> данные (base64)</summary>
        public readonly Dictionary<string, List<string>> Queues = new Dictionary<string, List<string>>();

        public ChirpStackStandIn(int port)
        {
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "ChirpStack stand-in" }.Start();
        }

        public int Port { get; }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    var context = listener.GetContext();
                    try
                    {
                        Answer(context);
                    }
                    catch (Exception)
                    {
                        context.Response.StatusCode = 400;
                        context.Response.Close();
                    }
                }
            }
            catch (Exception) { }
        }

        private void Answer(HttpListenerContext context)
        {
            var rq = context.Request;
            string path = rq.Url.AbsolutePath;
            string body = new StreamReader(rq.InputStream).ReadToEnd();
            JObject answer = null;
            int status = 200;
            lock (Queues)
            {
                if (path == "/api/internal/login")
                {
                    var login = JObject.Parse(body);
                    if ((string)login["email"] == Login && (string)login["password"] == Password)
                        answer = new JObject { ["jwt"] = Token };
                    else
                        status = 401;
                }
                else if (rq.Headers["Grpc-Metadata-Authorization"] != "Bearer " + Token)
                    status = 401;
                else if (path == "/api/applications")
                    answer = new JObject { ["result"] = new JArray(Applications.Where(a => a.Key.Contains(rq.QueryString["search"] ?? ""))
                        .Select(a => new JObject { ["id"] = a.Value.ToString(), ["name"] = a.Key })) };
                else if (path == "/api/devices")
                    answer = new JObject { ["result"] = new JArray((Devices.TryGetValue(int.Parse(rq.QueryString["applicationID"]), out var devices) ? devices : new Dictionary<string, string>())
                        .Select(d => new JObject { ["devEUI"] = d.Key, ["name"] = d.Value })) };
                else if (path.StartsWith("/api/devices/") && path.EndsWith("/queue"))
                {
                    string eui = path.Split('/')[3];
                    // A queue is made for any DevEUI, even one not listed in Devices, unlike
                    // ChirpStack, which answers an unknown device with not found.
                    if (!Queues.TryGetValue(eui, out var queue))
                        Queues[eui] = queue = new List<string>();
                    // Only POST appends; any other method lists the queue, so DELETE does not
                    // flush it as in ChirpStack.
                    if (rq.HttpMethod == "POST")
                    {
                        queue.Add((string)JObject.Parse(body)["deviceQueueItem"]["data"]);
                        // fCnt here is the queue length, not the device's downlink frame counter
                        // that ChirpStack returns.
                        answer = new JObject { ["fCnt"] = queue.Count };
                    }
                    else
                        answer = new JObject { ["deviceQueueItems"] = new JArray(queue.Select(d => new JObject { ["data"] = d })), ["totalCount"] = queue.Count };
                }
                else
                    status = 404;
            }
            context.Response.StatusCode = status;
            if (answer != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
