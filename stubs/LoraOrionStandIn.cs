// Stand-in LoRa Orion network server for tests and tries on 127.0.0.1: a WebSocket server (RFC 6455 over
// TcpListener; Mono's HttpListener does not accept WebSockets) that greets each link with a connect status
// and answers each get_data_req with the radio messages given to it for that devEui and time range, in one
// message "status\x03data list". An appid other than AppId gets the authentication error. It keeps the
// requests it was sent. It is not part of the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class LoraOrionStandIn : IDisposable
    {
        public class Message
        {
            public int MType;
            public string Data;
            public DateTime Time;
        }

        private readonly TcpListener listener;
        public string AppId = "1";
        public readonly Dictionary<string, List<Message>> Messages = new Dictionary<string, List<Message>>();
        public readonly List<JObject> Requests = new List<JObject>();

        /// <param name="port">Порт; 0 - свободный</param>
        public LoraOrionStandIn(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "LoRa Orion stand-in" }.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        private void Listen()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                        head.Append((char)stream.ReadByte());
                    string key = Regex.Match(head.ToString(), @"Sec-WebSocket-Key:\s*(\S+)", RegexOptions.IgnoreCase).Groups[1].Value;
                    // The handshake does not check the Upgrade, Connection or
                    // Sec-WebSocket-Version headers, which a WebSocket server under RFC 6455
                    // validates before switching.
                    string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);
                    string appId = Regex.Match(head.ToString(), @"[?&]appid=([^&\s]*)").Groups[1].Value;
                    bool good = appId == AppId;
                    Send(stream, new JObject { ["status"] = good ? 0 : 1, ["error_code"] = good ? 0 : 1 }.ToString());
                    for (string text; good && (text = Receive(stream)) != null; )
                    {
                        var request = JObject.Parse(text);
                        lock (Requests)
                            Requests.Add(request);
                        DateTime from = (DateTime)request["date_from"], to = (DateTime)request["date_to"];
                        var list = new JArray();
                        lock (Messages)
                            if (Messages.TryGetValue((string)request["devEui"], out var messages))
                                foreach (var m in messages.Where(m => m.Time >= from && m.Time <= to))
                                    list.Add(new JObject { ["mtype"] = m.MType, ["data"] = m.Data, ["time"] = m.Time });
                        Send(stream, new JObject { ["status"] = 0 }.ToString() + "\x03" + new JObject { ["status"] = 0, ["dataList"] = list }.ToString());
                    }
                }
            }
            catch (Exception) { }
        }

        private static void Send(Stream stream, string text)
        {
            byte[] payload = Encoding.UTF8.GetBytes(text);
            var frame = new List<byte> { 0x81 };
            if (payload.Length < 126)
                frame.Add((byte)payload.Length);
            else
                frame.AddRange(new byte[] { 126, (byte)(payload.Length >> 8), (byte)payload.Length });
            frame.AddRange(payload);
            stream.Write(frame.ToArray(), 0, frame.Count);
        }

        /// <summary>
        /// Text of the next client frame (masked, as a client sends it); null on close
        /// </summary>
        private static string Receive(Stream stream)
        {
            var reader = new BinaryReader(stream);
            // Each frame is taken as a whole text message: fragments are not joined, and a ping
            // gets no pong, unlike RFC 6455.
            int opcode = reader.ReadByte() & 0x0F;
            long length = reader.ReadByte() & 0x7F;
            if (length == 126)
                length = (reader.ReadByte() << 8) | reader.ReadByte();
            else if (length == 127)
                length = BitConverter.ToInt64(Enumerable.Reverse(reader.ReadBytes(8)).ToArray(), 0);
            byte[] mask = reader.ReadBytes(4), payload = reader.ReadBytes((int)length);
            for (int i = 0; i < payload.Length; i++)
                payload[i] ^= mask[i % 4];
            // On a close frame the link ends without sending a close frame back, which RFC 6455
            // expects.
            return opcode == 8 ? null : Encoding.UTF8.GetString(payload);
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
