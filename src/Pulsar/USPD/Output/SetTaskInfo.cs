using Newtonsoft.Json;
using Pulsar.USPD.Output.Types;

namespace Pulsar.USPD.Output
{
    /// <summary>
    /// Represents output result for some input commands.
    /// </summary>
    public sealed class SetTaskInfo
    {
        /// <summary>
        /// Operation status.
        /// </summary>
        [JsonProperty("Status", Required = Required.Always)]
        public SetTaskStatus Status { get; set; }

        /// <summary>
        /// Task identifier.
        /// </summary>
        [JsonProperty("Id", Required = Required.Always)]
        public int Id { get; set; }
    }
}
