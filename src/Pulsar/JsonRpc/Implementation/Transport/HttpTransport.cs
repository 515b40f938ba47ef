using Pulsar.JsonRpc.Transport;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Pulsar.JsonRpc.Implementation.Transport {
    /// <summary>
    /// Обеспечивает последовательную отправку и возврат данных в формате json
    /// </summary>
    public sealed class HttpTransport : ITransport {
        /// <summary>
        /// Тип содержимого
        /// </summary>
        private const string MEDIA_TYPE = "application/json";

        /// <summary>
        /// Используемый HTTP-клиент
        /// </summary>
        private readonly HttpClient httpClient;

        /// <summary>
        /// uri вызываемого метода в формате "203.0.113.10:80/"
        /// </summary>
        private readonly string uri;

        #region Constructor
            /// <summary>
            /// Возвращает экземпляр класса
            /// </summary>
            /// <param name="httpClient">Используемый HTTP-клиент</param>
            /// <param name="uri">Адрес обработчика</param>
            public HttpTransport(HttpClient httpClient, string uri) {
                // The HttpClient is borrowed, not owned; this class never disposes it.
                this.httpClient = httpClient;
                this.uri = uri;
            }
        #endregion

        #region Methods
            /// <summary>
            /// Отправляет письмо в формате json на сервер по указанному адресу в кодировке UTF-8
            /// </summary>
            /// <param name="data">Содержимое сообщения</param>
            /// <returns>Ответное сообщение</returns>
            public string SendRequest(string data) {
                return SendRequest(data, Encoding.UTF8);
            }

            /// <summary>
            /// The response status is not checked: an HTTP error page body is returned and then
            /// fails JSON-RPC parsing. The call blocks on .Result, which can deadlock when invoked
            /// from a thread with a single-threaded synchronization context, and faults arrive
            /// wrapped in AggregateException.
            /// </summary>
            public string SendRequest(string data, Encoding encoding) {
                HttpResponseMessage response = httpClient.PostAsync(uri, new StringContent(data, encoding, MEDIA_TYPE)).Result;
                return response.Content.ReadAsStringAsync().Result;
            }
        #endregion
    }
}
