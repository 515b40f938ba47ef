using Newtonsoft.Json;

namespace Pulsar.USPD.Input.Types
{
    /// <summary>
    /// Represents input type for WriteCurrentValues input data.
    /// </summary>
    public class ValueToWrite
    {
        /// <summary>
        /// A value.
        /// </summary>
        [JsonProperty("Value", Required = Required.Always)]
        public string Value { get; set; }

        /// <summary>
        /// A type of the value.
        /// </summary>
        [JsonProperty("TypeValue", Required = Required.Always)]
        public string ValueType { get; set; }
    }
}
