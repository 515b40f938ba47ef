/*
 * Error reply envelope that requires an "error" object with a code and a message.
 */
using Newtonsoft.Json;

namespace Pulsar.JsonRpc.Implementation.Transport {
    internal sealed class ErrorPackage : ResponsePackage {
        [JsonProperty("error", Required = Required.Always)]
        public RpcError Error { get; set; }
    }
}
