/*
 * Result reply envelope: the "result" field must appear, though it may be null.
 */
using Newtonsoft.Json;

namespace Pulsar.JsonRpc.Implementation.Transport {
    internal sealed class ResultPackage<T>: ResponsePackage {
        [JsonProperty("result", Required = Required.AllowNull)]
        public T Result { get; set; }
    }
}
