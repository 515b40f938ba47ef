/*
 * One named place property; Value stays a string beside its ValueType text, and every key is
 * required.
 */
using Newtonsoft.Json;

namespace Pulsar.USPD.Output
{
    public class PlaceProperty
    {
        [JsonProperty("Name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty("TypeValue", Required = Required.Always)]
        public string ValueType { get; set; }

        [JsonProperty("Value", Required = Required.Always)]
        public string Value { get; set; }
    }
}
