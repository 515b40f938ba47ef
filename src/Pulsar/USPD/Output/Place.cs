/*
 * One GetPlaces result: a required name plus optional properties and resource parameters.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Pulsar.USPD.Output
{
    public class Place
    {
        [JsonProperty("Name", Required = Required.Always)]
        public string Name { get; set; }

        /// <summary>
        /// Both lists use Required.Default and stay null when their keys are absent.
        /// </summary>
        [JsonProperty("Properties", Required = Required.Default)]
        public IEnumerable<PlaceProperty> Properties { get; set; }

        [JsonProperty("PropertyTypes", Required = Required.Default)]
        public IEnumerable<ResourceParameter> ResourceParameters { get; set; }
    }
}
