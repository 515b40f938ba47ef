/*
 * Holds one connection configuration as the server returns it, nested in
 * ConnectionInfo.Configuration; every property is Required.Always, so Json.NET rejects the reply
 * when any key is missing or null.
 */
using Newtonsoft.Json;

namespace Pulsar.USPD.Output
{
    public class ConfigurationInfo
    {
        [JsonProperty("ConnectConf", Required = Required.Always)]
        public int ConfigurationId { get; set; }

        /// <summary>
        /// Serial settings stay raw integers; no mapping to baud rate, stop-bit or parity values
        /// happens here.
        /// </summary>
        [JsonProperty("RS232Speed", Required = Required.Always)]
        public int Rs232Speed { get; set; }

        [JsonProperty("RS232StopBit", Required = Required.Always)]
        public int Rs232StopBits { get; set; }

        [JsonProperty("RS232Parity", Required = Required.Always)]
        public int Rs232Parity { get; set; }

        [JsonProperty("TimeOutAfter", Required = Required.Always)]
        public int TimeoutAfter { get; set; }

        [JsonProperty("TimeOutAnswer", Required = Required.Always)]
        public int TimeoutAnswer { get; set; }

        [JsonProperty("MaxRepeat", Required = Required.Always)]
        public int MaxRepeats { get; set; }

        [JsonProperty("DataBit", Required = Required.Always)]
        public int DataBits { get; set; }
    }
}
