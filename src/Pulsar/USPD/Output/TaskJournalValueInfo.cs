/*
 * One journal entry in GetTaskInfoJournal.Values: start time, end time and raw value bytes, all
 * from optional keys.
 */
using Pulsar.JsonRpc.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Pulsar.USPD.Output
{
    public class TaskJournalValueInfo
    {
        [JsonProperty("TimeStart", Required = Required.Default)]
        [JsonConverter(typeof(UspdDateTimeFormat))]
        public DateTime TimeStart { get; set; }

        /// <summary>
        /// Unlike TimeStart, TimeEnd has no UspdDateTimeFormat converter and stays the raw string.
        /// </summary>
        [JsonProperty("TimeEnd", Required = Required.Default)]
        public string TimeEnd { get; set; }

        [JsonProperty("Value", Required = Required.Default)]
        public List<byte> Value { get; set; }
    }
}
