/*
 * Handles an HTTP POST whose JSON body comes from a network server: the body is read, the request
 * is answered with status 200 at once, and the JSON is converted to bytes and handed to one of two
 * callbacks chosen by its port field. Port 11 goes through Converter.FromJsonObject to the marker
 * callback, port 22 through FromJsonObject22 to the second callback, and any other port is
 * dropped.
 */
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SerialTepl;
using SerialTepl.Http;
using static SerialTepl.Http.Server;
using SerialTepl.Handlers;
using System;
using System.IO;
using System.Net;

namespace ReaderTepl.Handlers
{
    public sealed class HttpChirpHandler : RequestHandler
    {
        private readonly ProcessMarkersDelegate _recivPort11Delegate;
        private readonly SerialBytes _recivPort22Delegate;

        public HttpChirpHandler(HttpListenerContext context, ProcessMarkersDelegate? processMarkersDelegate, SerialBytes? recivPort22Delegate) : base(context)
        {
            _recivPort11Delegate = processMarkersDelegate;
            _recivPort22Delegate = recivPort22Delegate;
        }

        public override void Post()
        {
            // Locking on the handler serializes Post calls on this instance only.
            lock (this)
            {
                var sr = new StreamReader(Request.InputStream, Request.ContentEncoding);
                // A missing content type, or one that differs from the expected header ignoring
                // case, is answered with 200 and ignored, so the sender sees no error.
                if (Request.ContentType == null ||
                    !Request.ContentType.ToUpper().Equals(ReaderTeplText.Converter_HttpPostHead.ToUpper()))
                {
                    Finish(200);
                    return;
                }

                JObject? jsonObject = JsonConvert.DeserializeObject(sr.ReadToEnd()) as JObject;

                // The response is finished before conversion and the callbacks run.
                Finish(200);
                int port = 11;
                try
                {
                    // A missing or non-numeric port, or a body that parses to something other than
                    // a JSON object, throws here and falls back to port 11 through the catch.
                    port = int.Parse(jsonObject![Converter.JsonField_port]!.ToString());
                }
                catch (Exception)
                {
                    port = 11;
                }

                byte[]? buffer;

                switch (port)
                {
                    case 11:
                        buffer = Converter.FromJsonObject(jsonObject!);
                        _recivPort11Delegate?.Invoke(buffer);
                        break;
                    case 22:
                        buffer = Converter.FromJsonObject22(jsonObject!);
                        _recivPort22Delegate?.Invoke(buffer);
                        break;
                    default:
                        // Any other port calls no callback.
                        buffer = null;
                        break;
                }
            }
        }

        /// <summary>
        /// Обработать порт из данных
        /// </summary>
        private void ProcessBufferToPortIndex(byte[] buffer,  int port)
        {
            if (port == 11)
            {
                _recivPort11Delegate?.Invoke(buffer);
                return;
            }
            if (port == 22)
            {
                _recivPort22Delegate?.Invoke(buffer);
                return;
            }
        }
    }
}
