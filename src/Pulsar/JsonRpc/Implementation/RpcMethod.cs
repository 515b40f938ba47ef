using Pulsar.JsonRpc.Implementation.Transport;
using Pulsar.JsonRpc.Transport;
using System;
using System.Collections.Generic;

namespace Pulsar.JsonRpc.Implementation {
    internal sealed class RpcMethod : IRpcMethod {
        /// <summary>
        /// Обеспечивает последовательную передачу данных к серверу и обратно
        /// </summary>
        private readonly ITransport transport;
        /// <summary>
        /// When set, receives the serialized request text before it is sent.
        /// </summary>
        public EventHandler log_request { get; set; }
        /// <summary>
        /// When set, receives the deserialized result serialized back to JSON, not the raw server
        /// text; on an error response this is the default of T.
        /// </summary>
        public EventHandler log_response { get; set; }

        /// <summary>
        /// Параметры вызываемого метода
        /// </summary>
        private readonly List<object> parameters;

        public RpcMethod(string methodName, ITransport transport) {
            MethodName = methodName;
            this.transport = transport;
            parameters = new List<object>();
        }

        /// <summary>
        /// Имя вызываемого метода
        /// </summary>
        public string MethodName { get; private set; }

        /// <summary>
        /// Возвращает параметры вызываемого метода
        /// </summary>
        public IEnumerable<object> Parameters {
            get { return parameters; }
        }

        /// <summary>
        /// Возвращает экземпляр класса с указанными параметрами
        /// </summary>
        /// <param name="values">Вводимые параметры</param>
        public IRpcMethod WithParameters(IEnumerable<object> values) {
            // Parameters accumulate: calling this twice on the same object appends both sets in
            // order.
            this.parameters.AddRange(values);
            return this;
        }

        /// <summary>
        /// Возвращает экземпляр класса с указанным параметром
        /// </summary>
        /// <param name="value">Вводимый параметр</param>
        public IRpcMethod WithParameter(object value) {
            return WithParameters(new object[1] { value });
        }

        /// <summary>
        /// Возвращает экземпляр класса с указанной информацией о сессии
        /// </summary>
        /// <param name="sessionInfo">Вводимая сессия</param>
        public IRpcMethod WithSession(object sessionInfo) {
            // The session value always goes first, even if parameters were added earlier; calling
            // it twice puts the later session ahead of the earlier one.
            this.parameters.Insert(0, sessionInfo);
            return this;
        }

        /// <summary>
        /// Совершает вызов метода на сервере с указанным id вызова
        /// </summary>
        /// <param name="id">Id вызова</param>
        /// <returns>Результат BeginExecute</returns>
        public IRpcResponse<T> Execute<T>(int id = 0) {
            // The request is serialized once for logging and again for sending, so a parameter
            // object changed by a log handler can alter what is sent.
            var request = new RequestPackage(id, MethodName, Parameters);
            if (log_request != null) {
                EvetArgsMetod args = new EvetArgsMetod();
                args.data = request.ToString();
                log_request(this, args);
            }
                

            // This blocks until the server answers; transport and HTTP failures propagate as
            // exceptions rather than as an error response.
            RpcResponse<T> result = new RpcResponse<T>(transport.SendRequest(request.ToString()));
            if (log_response != null) {
                EvetArgsMetod args = new EvetArgsMetod();
                args.data = Newtonsoft.Json.JsonConvert.SerializeObject(result.Result);
                log_response(this, args);
            }

            return result;
        }
    }

    public class EvetArgsMetod : EventArgs {
        public string data;
    }
}
