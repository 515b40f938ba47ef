using Newtonsoft.Json;
using Pulsar.USPD.Input.Types;

namespace Pulsar.USPD.Input
{
    /// <summary>
    /// Represents input data for ReadCurrentValues method.
    /// </summary>
    public sealed class ReadCurrentValuesParameters : BasicTaskParameters
    {
        /// <summary>
        /// Initializes a new instance of the object.
        /// </summary>
        public ReadCurrentValuesParameters() : base(TaskType.ReadCurrent)
        {
        }
        
        /// <summary>
        /// Period between reading.
        /// </summary>
        [JsonProperty("Period", Required = Required.Always)]
        public int Period { get; set; }
    }
}
