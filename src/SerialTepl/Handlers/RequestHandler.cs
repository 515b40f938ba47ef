/*
 * Base for objects that each answer one HTTP request. Server creates one handler per request and
 * calls Post for POST, or Finish(405) for other methods. Finish writes the status code and closes
 * the response.
 */
using System.Net;

namespace SerialTepl.Handlers
{
    /// <summary>
    /// Обработчик одного HTTP-запроса сервера SerialTepl.Http.Server
    /// </summary>
    public abstract class RequestHandler
    {
        private bool finished;

        protected RequestHandler(HttpListenerContext context)
        {
            Context = context;
        }

        protected HttpListenerContext Context { get; }

        protected HttpListenerRequest Request { get { return Context.Request; } }

        /// <summary>
        /// Ответ с кодом статуса (один раз)
        /// </summary>
        public void Finish(int statusCode)
        {
            // Repeated calls return here, so the status is set and the response is closed at most
            // once per handler.
            if (finished)
                return;
            finished = true;
            Context.Response.StatusCode = statusCode;
            Context.Response.Close();
        }

        public virtual void Post()
        {
            Finish(405);
        }
    }
}
