/*
 * Resource parameter name, read from the required "ParameterType" key.
 */
using Newtonsoft.Json;

namespace Pulsar.USPD.Output
{
    public class ResourceParameter
    {
        [JsonProperty("ParameterType", Required = Required.Always)]
        public string Name { get; set; }
    }
}
