/*
 * Exchanges bytes with a LoRaWAN meter over the ChirpStack HTTP API. Connect logs in and keeps the
 * returned token, which Request attaches to every later call. Close drops the token and the
 * HttpClient, and Connected only reflects whether a token is held. SendArray queues the bytes as a
 * base64 downlink for Current_EUI. ReadUplink then streams that device's events and gathers uplink
 * data until FindE accepts it or AfteTime runs out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Logging;
using Newtonsoft.Json.Linq;

namespace SerialTepl
{
    /// <summary>
    /// Обмен с LoRaWAN-прибором через REST API сервера ChirpStack: запрос уходит в очередь downlink
    /// устройства Current_EUI, ответ берётся из потока событий устройства (uplink). Current_EUI
    /// выставляет DeviceTools.LoraWanWrapper перед каждым чтением.
    /// </summary>
    public class SerialChirpStack : SerialPortBase
    {
        private SerialChirpStackInfo info;
        private HttpClient http;
        private string jwt;

        /// <summary>
        /// LoRaWAN FPort для запросов к прибору.
        /// </summary>
        public int FPort { get; set; } = 2;

        /// <summary>
        /// DevEUI прибора, к которому уходят следующие запросы.
        /// </summary>
        public string Current_EUI { get; set; }

        /// <summary>
        /// Defaults: wait up to 60 000 ms for an answer, and make a single attempt per SendArray.
        /// </summary>
        public SerialChirpStack()
        {
            _AfteTime = 60000;
            _MaxRepeat = 1;
        }

        public override int TypeConnect => 26;

        public override bool Connected => jwt != null;

        private string Url(string path) => "http://" + info.Chirpstack_Point + path;

        /// <summary>
        /// The authorization header is added only once a token exists, so the login request goes
        /// without it. A body is sent as UTF-8 JSON.
        /// </summary>
        private HttpRequestMessage Request(HttpMethod method, string path, JObject body = null)
        {
            var rq = new HttpRequestMessage(method, Url(path));
            if (jwt != null) rq.Headers.Add("Grpc-Metadata-Authorization", "Bearer " + jwt);
            if (body != null) rq.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
            return rq;
        }

        /// <summary>
        /// Вход на сервер (POST /api/internal/login); true, если получен токен.
        /// </summary>
        public override bool Connect(object ConInf)
        {
            // A settings object of another type returns false before Close, so any current session
            // stays in place.
            if (!(ConInf is SerialChirpStackInfo ci)) return false;
            Close();
            info = ci;
            // The timeout is AfteTime but never under 5 s: 60 000 ms stays 60 s, and 1 000 ms
            // becomes 5 s.
            http = new HttpClient { Timeout = TimeSpan.FromMilliseconds(Math.Max(AfteTime, 5000)) };
            try
            {
                var login = new JObject { ["email"] = info.Chirpstack_Login, ["password"] = info.Chirpstack_Password };
                using (var rs = http.SendAsync(Request(HttpMethod.Post, "/api/internal/login", login)).Result)
                {
                    if (!rs.IsSuccessStatusCode)
                    {
                        History?.Error("ChirpStack: вход не выполнен, " + (int)rs.StatusCode);
                        return false;
                    }
                    // A reply without a "jwt" field gives null here, and Connect then returns
                    // false.
                    jwt = (string)JObject.Parse(rs.Content.ReadAsStringAsync().Result)["jwt"];
                }
                History?.Info("ChirpStack: подключено к " + info.Chirpstack_Point);
                return jwt != null;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "ChirpStack: нет связи с " + info.Chirpstack_Point);
                History?.Error("ChirpStack: нет связи с " + info.Chirpstack_Point);
                return false;
            }
        }

        public override bool SetConfig(object ConfigInfo)
        {
            if (ConfigInfo == null) return true;
            if (!(ConfigInfo is SerialChirpStackInfo)) return false;
            // While connected, this returns true without applying the new settings. Otherwise it
            // logs in with them.
            return Connected || Connect(ConfigInfo);
        }

        public override object GetConfig() => info;

        public override void Close()
        {
            jwt = null;
            http?.Dispose();
            http = null;
        }

        /// <summary>
        /// Ставит запрос в очередь downlink (POST /api/devices/{eui}/queue) и читает поток событий
        /// устройства, пока FindE не найдёт конец ответа в данных uplink или не истечёт AfteTime.
        /// </summary>
        public override byte[] SendArray(byte[] OutBytes)
        {
            if (!Connected || string.IsNullOrEmpty(Current_EUI)) return null;
            // Each byte becomes the char with the same code, so 0xC8 turns into U+00C8. FindE
            // compares request and answer as such strings.
            var sOut = new string(OutBytes.Select(b => (char)b).ToArray());
            // A rejected queue item, an exception or a wait with no answer moves on to the next
            // attempt. After MaxRepeat attempts the result is null.
            for (int repeat = 0; repeat < MaxRepeat; repeat++)
            {
                try
                {
                    // An unconfirmed downlink on FPort with the payload in base64; for example,
                    // bytes 01 02 become "AQI=".
                    var item = new JObject
                    {
                        ["deviceQueueItem"] = new JObject
                        {
                            ["devEUI"] = Current_EUI,
                            ["confirmed"] = false,
                            ["fPort"] = FPort,
                            ["data"] = Convert.ToBase64String(OutBytes)
                        }
                    };
                    using (var rs = http.SendAsync(Request(HttpMethod.Post, "/api/devices/" + Current_EUI + "/queue", item)).Result)
                        if (!rs.IsSuccessStatusCode)
                        {
                            History?.Warning("ChirpStack: запрос не поставлен в очередь " + Current_EUI + ", " + (int)rs.StatusCode);
                            continue;
                        }
                    WriteBytesEvent(OutBytes);
                    var answer = ReadUplink(sOut);
                    if (answer != null)
                    {
                        ReadBytesEvent(answer);
                        return answer;
                    }
                    History?.Warning("ChirpStack: нет ответа от " + Current_EUI);
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "ChirpStack: ошибка обмена с " + Current_EUI);
                }
            }
            return null;
        }

        private byte[] ReadUplink(string sOut)
        {
            var till = DateTime.Now.AddMilliseconds(AfteTime);
            var rq = Request(HttpMethod.Get, "/api/devices/" + Current_EUI + "/events");
            // ResponseHeadersRead returns as soon as the headers arrive, so the event stream can
            // be read line by line while the server keeps it open.
            using (var rs = http.SendAsync(rq, HttpCompletionOption.ResponseHeadersRead).Result)
            using (var reader = new StreamReader(rs.Content.ReadAsStreamAsync().Result))
            {
                // Data from consecutive uplinks is appended. An answer split over frames "AQI="
                // and "Aw==" is tested as 01 02 03.
                var data = new List<byte>();
                string line;
                // The deadline is checked before each ReadLine, which itself blocks until a line
                // arrives or the stream ends.
                while (DateTime.Now < till && (line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0) continue;
                    var result = JObject.Parse(line)["result"];
                    // Only events whose result type is "up" carry meter data; other kinds of event
                    // are skipped.
                    if (result == null || (string)result["type"] != "up") continue;
                    // payloadJSON is a JSON document held as a string, so it is parsed a second
                    // time to reach the base64 data field.
                    var payload = JObject.Parse((string)result["payloadJSON"]);
                    var b64 = (string)payload["data"];
                    if (string.IsNullOrEmpty(b64)) continue;
                    data.AddRange(Convert.FromBase64String(b64));
                    var sIn = new string(data.Select(b => (char)b).ToArray());
                    // FindE returning 0 means the collected bytes complete the answer. With no
                    // FindE, the first uplink that has data is returned.
                    if (FindE == null || FindE(sOut, sIn) == 0)
                        return data.ToArray();
                }
            }
            return null;
        }
    }
}
