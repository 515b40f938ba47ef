using Newtonsoft.Json;

namespace Pulsar.JsonRpc.Implementation {
    /// <summary>
    /// Code and message must be present when deserializing; data may be absent and stays null.
    /// </summary>
    internal sealed class RpcError:IRpcError {
        /// <summary>
        /// Код, определяющий ошибку
        /// </summary>
        [JsonProperty("code", Required = Required.Always)]
        public int Code { get; set; }

        /// <summary>
        /// Сообщение с описанием ошибки
        /// </summary>
        [JsonProperty("message", Required = Required.Always)]
        public string Message { get; set; }

        /// <summary>
        /// Дополнительная информация об ошибке
        /// </summary>
        [JsonProperty("data", Required = Required.Default)]
        public object Data { get; set; }
    }
}
