/*
 * Accepts HTTP requests on one port for any host name and sends each to a RequestHandler subclass
 * chosen by its URL path. RegisterHandler fills the path table and Start opens the listener, then
 * runs Listen on a background thread. Stop closes the listener, which makes the blocked GetContext
 * throw and ends that thread. Every handler instance gets the same processMarkers delegate and
 * SerialBytes through its constructor.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using SerialTepl.Handlers;

namespace SerialTepl.Http
{
    /// <summary>
    /// HTTP-сервер приёма данных (uplink) на всех адресах: запрос по зарегистрированному пути
    /// обрабатывает новый экземпляр обработчика, созданный с (HttpListenerContext,
    /// ProcessMarkersDelegate, SerialBytes)
    /// </summary>
    public class Server
    {
        public delegate void ProcessMarkersDelegate(byte[] data);

        private readonly ProcessMarkersDelegate processMarkers;
        private readonly SerialBytes serialBytes;
        private readonly Dictionary<string, Type> handlers = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private HttpListener listener;

        public Server(ProcessMarkersDelegate processMarkers, SerialBytes serialBytes)
        {
            this.processMarkers = processMarkers;
            this.serialBytes = serialBytes;
        }

        public void RegisterHandler(string path, Type handlerType)
        {
            // Keys are stored without trailing slashes and compared ignoring case, so "/Lora/" and
            // "/lora" hit the same entry. Registering a path again replaces its type.
            handlers[path.TrimEnd('/')] = handlerType;
        }

        /// <summary>
        /// Запуск приёма на порту; maxRequests - сколько запросов принять, -1 - без ограничения
        /// </summary>
        public void Start(int port, int maxRequests)
        {
            listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://+:{0}/", port));
            listener.Start();
            new Thread(() => Listen(maxRequests)) { IsBackground = true, Name = "HTTP " + port }.Start();
        }

        public void Stop()
        {
            listener?.Close();
        }

        private void Listen(int maxRequests)
        {
            // Every accepted request counts, 404 answers included. With maxRequests 2 the thread
            // serves two requests and exits, and with 0 it exits at once.
            for (int count = 0; maxRequests < 0 || count < maxRequests; count++)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    if (!handlers.TryGetValue(context.Request.Url.AbsolutePath.TrimEnd('/'), out Type type))
                    {
                        context.Response.StatusCode = 404;
                        context.Response.Close();
                        continue;
                    }
                    // The type needs a constructor taking (HttpListenerContext,
                    // ProcessMarkersDelegate, SerialBytes). Any exception from creating or running
                    // the handler is logged, and the loop goes on to the next request.
                    var handler = (RequestHandler)Activator.CreateInstance(type, context, processMarkers, serialBytes);
                    if (context.Request.HttpMethod == "POST")
                        handler.Post();
                    else
                        handler.Finish(405);
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error(ex, "Ошибка обработки HTTP-запроса");
                }
            }
        }
    }
}
