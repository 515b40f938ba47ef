using Newtonsoft.Json;
using System.Collections.Generic;

namespace Pulsar.USPD.Input
{
    /// <summary>
    /// Represents input data to operate Tasks.
    /// </summary>
    public class TasksIdsParameters
    {
        /// <summary>
        /// List of tasks identifiers.
        /// </summary>
        [JsonProperty("Task_id", Required = Required.Always)]
        public IEnumerable<int> Ids { get; set; }
    }
}
