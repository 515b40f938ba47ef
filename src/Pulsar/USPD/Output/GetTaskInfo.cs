using Newtonsoft.Json;
using Pulsar.USPD.Output.Types;
using System.Collections.Generic;

namespace Pulsar.USPD.Output
{
    /// <summary>
    /// Represents result of a task.
    /// </summary>
    public class GetTaskInfo
    {
        /// <summary>
        /// Task identifier.
        /// </summary>
        [JsonProperty("Id", Required = Required.Always)]
        public int Id { get; set; }

        /// <summary>
        /// Collection of task results.
        /// </summary>
        [JsonProperty("Res", Required = Required.Default)]
        public IEnumerable<TaskValueInfo> Values { get; set; }

        /// <summary>
        /// Task status.
        /// </summary>
        [JsonProperty("Status", Required = Required.Always)]
        public GetTaskStatus Status
        {
            // Check this before Values; Res can be missing when the task has not started yet or
            // does not exist.
            get;
            set;
        }
    }
}
