using Newtonsoft.Json;
using Pulsar.USPD.Output.Types;

namespace Pulsar.USPD.Output
{
    /// <summary>
    /// Represents login result.
    /// </summary>
    public sealed class LoginInfo
    {
        /// <summary>
        /// Operation status.
        /// </summary>
        [JsonProperty("Status", Required = Required.Always)]
        public LoginStatus Status { get; set; }

        /// <summary>
        /// Unique identifier of a session. 
        /// </summary>
        [JsonProperty("SessionId", Required = Required.Default)]
        public string SessionId { get; set; }
    }
}
