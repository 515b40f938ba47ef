/*
 * Reply fields shared by both envelopes: "jsonrpc" must be present, and "id" must appear but may
 * be null.
 */
using Newtonsoft.Json;

namespace Pulsar.JsonRpc.Implementation.Transport {
    internal abstract class ResponsePackage {
        [JsonProperty("jsonrpc", Required = Required.Always)]
        public string Version { get; set; }

        [JsonProperty("id", Required = Required.AllowNull)]
        public int? Id { get; set; }
    }
}
