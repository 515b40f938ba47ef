using Pulsar.JsonRpc.Implementation.Transport;
using System.Net.Http;

namespace Pulsar.JsonRpc.Implementation {

    /// <summary>
    /// Обеспечивает методы для взаимодействия с сервером через протокол json-rpc 2.0
    /// </summary>
    public sealed class HttpJsonRpcClient:IJsonRpcClient {

        /// <summary>
        /// Обеспечивает последовательную передачу данных к серверу и обратно
        /// </summary>
        private readonly HttpTransport transport;

        #region Constructors
            /// <summary>
            /// Возвращает экземпляр класса
            /// </summary>
            /// <param name="httpClient">Используемый HTTP-клиент</param>
            /// <param name="uri">Точка назначения запросов</param>
            public HttpJsonRpcClient(HttpClient httpClient, string uri) {
                // One transport is shared by every method object this client creates, so all calls
                // go through the same HttpClient and address.
                transport = new HttpTransport(httpClient, uri);
            }
        #endregion

        #region Methods
            /// <summary>    
            /// Делегирует вызов метода на сервер
            /// </summary>
            /// <param name="methodName">Имя вызываемого метода</param>
            /// <returns>Экземпляр класса</returns>
            public IRpcMethod Method(string methodName) {
                // Each call returns a fresh method object with an empty parameter list, so
                // parameters from one call never leak into another.
                return new RpcMethod(methodName, transport);
            }
        #endregion
    }
}
