// Replacement for the Pulsar.LoraRpc ChirpStack REST client (the maker's library, not in the
// repository): the members RadioLinkConnectRead calls, over HttpClient and the ChirpStack REST API
// that SerialChirpStack uses (login token in Grpc-Metadata-Authorization): session, application id by
// name, device EUIs of an application (EUI -> device name, the factory number), downlink queue.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Pulsar.LoraRpc
{
    public class LoraClient
    {
        public class QueueItem
        {
            public string data;
        }

        private readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly string endpoint;
        private string jwt;

        /// <param name="endpoint">Сервер ChirpStack: "адрес:порт"</param>
        public LoraClient(string endpoint)
        {
            this.endpoint = "http://" + endpoint;
        }

        /// <summary>
        /// Код ответа последнего запроса (OK - сессия действует)
        /// </summary>
        public HttpStatusCode Status { get; private set; } = HttpStatusCode.Unauthorized;

        private JObject Send(HttpMethod method, string path, JObject body = null)
        {
            try
            {
                var rq = new HttpRequestMessage(method, endpoint + path);
                if (jwt != null)
                    rq.Headers.Add("Grpc-Metadata-Authorization", "Bearer " + jwt);
                if (body != null)
                    rq.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                using (var rs = http.SendAsync(rq).Result)
                {
                    Status = rs.StatusCode;
                    return rs.IsSuccessStatusCode ? JObject.Parse(rs.Content.ReadAsStringAsync().Result) : null;
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Warn(e, "ChirpStack: нет связи с " + endpoint);
                Status = HttpStatusCode.ServiceUnavailable;
                return null;
            }
        }

        public bool CreateSession(string login, string password)
        {
            jwt = null;
            jwt = (string)Send(HttpMethod.Post, "/api/internal/login", new JObject { ["email"] = login, ["password"] = password })?["jwt"];
            return jwt != null;
        }

        /// <summary>
        /// Номер приложения с именем name; нет - -1
        /// </summary>
        public int GetApplicationID(string name)
        {
            var app = Send(HttpMethod.Get, "/api/applications?limit=1000&search=" + Uri.EscapeDataString(name ?? ""))?["result"]?
                .FirstOrDefault(a => (string)a["name"] == name);
            return app == null ? -1 : (int)app["id"];
        }

        /// <summary>
        /// Устройства приложения: DevEUI -> имя устройства
        /// </summary>
        public Dictionary<string, string> Get_devEUIs(int applicationId)
        {
            var res = new Dictionary<string, string>();
            var devices = Send(HttpMethod.Get, "/api/devices?limit=1000&applicationID=" + applicationId)?["result"];
            if (devices != null)
                foreach (var d in devices)
                    res[(string)d["devEUI"]] = (string)d["name"];
            return res;
        }

        /// <summary>
        /// EUI устройства с заводским номером factoryNo; не найдено - пустая строка
        /// </summary>
        public string SearchPulsarEUI(Dictionary<string, string> devEUIs, string factoryNo)
        {
            foreach (var pair in devEUIs)
                if (pair.Value == factoryNo)
                    return pair.Key;
            return string.Empty;
        }

        /// <summary>
        /// Ставит данные в очередь downlink устройства; счетчик кадра, ошибка - -1
        /// </summary>
        public int SetQueue(string devEUI, byte[] data)
        {
            var item = new JObject { ["deviceQueueItem"] = new JObject { ["devEUI"] = devEUI, ["confirmed"] = false, ["fPort"] = 2, ["data"] = Convert.ToBase64String(data) } };
            return (int?)Send(HttpMethod.Post, "/api/devices/" + devEUI + "/queue", item)?["fCnt"] ?? -1;
        }

        public IEnumerable<QueueItem> GetQueue(string devEUI)
        {
            var items = Send(HttpMethod.Get, "/api/devices/" + devEUI + "/queue")?["deviceQueueItems"];
            return items == null ? new QueueItem[0] : items.Select(i => new QueueItem { data = (string)i["data"] }).ToArray();
        }
    }
}
