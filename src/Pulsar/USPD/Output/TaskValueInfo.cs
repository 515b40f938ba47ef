/*
 * One value in GetTaskInfo.Values: timestamp, value text, its type text and a quality number.
 */
using Pulsar.JsonRpc.Converters;
using Newtonsoft.Json;
using System;

namespace Pulsar.USPD.Output
{
    public class TaskValueInfo
    {
        [JsonProperty("DateTime", Required = Required.Default)]
        [JsonConverter(typeof(UspdDateTimeFormat))]
        public DateTime DateTime { get; set; }

        [JsonProperty("Value", Required = Required.Default)]
        public string Value { get; set; }

        [JsonProperty("TypeValue", Required = Required.Default)]
        public string ValueType { get; set; }

        /// <summary>
        /// Keys are optional; an absent Quality or DateTime leaves 0 or default(DateTime), since
        /// neither property is nullable.
        /// </summary>
        [JsonProperty("Quality", Required = Required.Default)]
        public int Quality { get; set; }
    }
}
