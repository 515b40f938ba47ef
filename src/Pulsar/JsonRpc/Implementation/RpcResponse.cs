/*
 * Turns a raw JSON-RPC reply string into a typed response as soon as it is constructed. A reply
 * that fits the result envelope fills Result; otherwise HasErrors is set, and Error is filled if
 * the reply fits the error envelope.
 */
using Newtonsoft.Json;
using Pulsar.JsonRpc.Implementation.Transport;
using System;

namespace Pulsar.JsonRpc.Implementation {
    internal sealed class RpcResponse<T> : IRpcResponse<T> {
        /// <summary>
        /// Информация о наличии ошибок
        /// </summary>
        public bool HasErrors { get; private set; }

        /// <summary>
        /// Результат вызова
        /// </summary>
        public T Result { get; private set; }
        
        /// <summary>
        /// Информация об ошибке
        /// </summary>
        public IRpcError Error { get; private set; }

        public RpcResponse(string response) {
            ParseResponse(response);
        }
        
        /// <summary>
        /// Определяет наличие ошибки 
        /// </summary>
        /// <param name="response">Ответ сервера</param>
        private void ParseResponse(string response) {
            ResultPackage<T> resultPackage;
            // The result envelope needs the "result" key to be present, so a successful reply
            // whose result is null still counts as success.
            if (TryDeserializeObject<ResultPackage<T>>(response, out resultPackage)) {
                Result = resultPackage.Result;
                return;
            }
            // Error stays null when the reply fits neither envelope, so callers should check it
            // even when HasErrors is true.
            HasErrors = true;
            ErrorPackage errorPackage;
            if (TryDeserializeObject<ErrorPackage>(response, out errorPackage)) {
                Error = errorPackage.Error;
            }
        }

        private bool TryDeserializeObject<J>(string source, out J obj) {
            obj = Activator.CreateInstance<J>();
            try {
                obj = JsonConvert.DeserializeObject<J>(source);
                // A literal null reply deserializes to null and is treated as failure.
                return obj != null;

            } catch (JsonSerializationException) {
                return false;
            }
        }
    }
}
