using Newtonsoft.Json;
using Pulsar.JsonRpc.Converters;
using Pulsar.USPD.Input.Types;
using System;

namespace Pulsar.USPD.Input
{
    /// <summary>
    /// Represents basic parameters type to read Archives (from device or USPD).
    /// </summary>
    public abstract class BasicReadArchivesValuesParameters : BasicTaskParameters
    {
        /// <summary>
        /// Initializes a new instance of the object.
        /// </summary>
        /// <param name="taskType">Type of a new task.</param>
        protected BasicReadArchivesValuesParameters(TaskType taskType) : base(taskType)
        {
        }

        /// <summary>
        /// Period between two values.
        /// </summary>
        [JsonProperty("Period", Required = Required.Always)]
        public int Period { get; set; }

        /// <summary>
        /// Start date and time of a new archive.
        /// </summary>
        [JsonProperty("DateStart", Required = Required.Always)]
        [JsonConverter(typeof(UspdDateTimeFormat))]
        public DateTime DateStart { get; set; }

        /// <summary>
        /// End date and time of a new archive.
        /// </summary>
        [JsonProperty("DateEnd", Required = Required.Always)]
        [JsonConverter(typeof(UspdDateTimeFormat))]
        public DateTime DateEnd { get; set; }

        /// <summary>
        /// Type of an archive.
        /// </summary>
        [JsonProperty("TypeArh", Required = Required.Always)]
        public ArchiveType ArchiveType { get; set; }
    }
}
