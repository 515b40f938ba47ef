using Newtonsoft.Json;

namespace Pulsar.USPD.Input
{
    /// <summary>
    /// Represents input data.
    /// </summary>
    public sealed class SessionInfoParameters
    {
        /// <summary>
        /// Unique identifier of a session. 
        /// </summary>
        [JsonProperty("SessionId", Required = Required.Always)]
        public string SessionId { get; set; }
    }
}
