/*
 * Builds the JSON-RPC 2.0 request body, which RpcMethod.Execute turns into text with ToString
 * before sending it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Pulsar.JsonRpc.Implementation.Transport {
    internal sealed class RequestPackage {
        private const string VERSION = "2.0"; 

        public RequestPackage(int id, string method, IEnumerable<object> parameters) {
            Id = id;
            Method = method;
            Version = VERSION;
            // Only the reference is stored, so the sequence is serialized as it is when ToString
            // runs.
            Parameters = parameters;
        }

        [JsonProperty("id", Required = Required.Always)]
        public int Id { get; private set; }

        [JsonProperty("method", Required = Required.Always)]
        public string Method { get; private set; }

        [JsonProperty("jsonrpc", Required = Required.Always)]
        public string Version { get; private set; }

        /// <summary>
        /// An empty parameter list is written as "params":[] and is not left out.
        /// </summary>
        [JsonProperty("params")]
        public IEnumerable<object> Parameters { get; private set; }

        public override string ToString() {
            return JsonConvert.SerializeObject(this);
        }
    }
}
