using Newtonsoft.Json;
using Pulsar.USPD.Input.Types;
using System.Collections.Generic;

namespace Pulsar.USPD.Input
{
    /// <summary>
    /// Represents base class for types with task parameters.
    /// </summary>
    public abstract class BasicTaskParameters : BasicPlaceParameters
    {
        /// <summary>
        /// Initializes a new instance of the object.
        /// </summary>
        /// <param name="taskType">Type of a new task.</param>
        protected BasicTaskParameters(TaskType taskType)
        {
            // Fixed by the subclass constructor. The private setter keeps each request type bound
            // to one task kind.
            this.TaskType = taskType;
        }

        /// <summary>
        /// Type of a new task.
        /// </summary>
        [JsonProperty("TypeTask", Required = Required.Always)]
        public TaskType TaskType { get; private set; }

        /// <summary>
        /// A task lifetime after its execution.
        /// </summary>
        [JsonProperty("Lifetime", Required = Required.Always)]
        public int Lifetime { get; set; }

        /// <summary>
        /// Optional flags. List of flags.
        /// </summary>
        [JsonProperty("Options", Required = Required.Always)]
        public IEnumerable<string> Parameters
        {
            get
            {
                // Exposes the live flag list, not a copy. It is empty unless flags were set, and
                // always serialized.
                return this.options;
            }
        }
    }
}
