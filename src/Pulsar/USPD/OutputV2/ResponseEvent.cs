/*
 * Model for event journal replies. EventData carries a status and an array of JournalData records,
 * each with a start time, an end time kept as text, and optional raw bytes. The public
 * UspdDateTimeFormat.format formats the start time in the request path, while the private
 * converter parses record start times.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;


namespace Pulsar.USPD.OutputV2
{
    public class ResponseEvent
    {
        public static String Prefix = "/api/v1/events/";
        public class UspdDateTimeFormat : IsoDateTimeConverter
        {
            public static string format = "dd.MM.yyyyTHH:mm:ss";
            public UspdDateTimeFormat()
            {
                DateTimeFormat = format;
                Culture = CultureInfo.InvariantCulture;
            }
        }
        private class UspdJournalData : IsoDateTimeConverter
        {
            /// <summary>
            /// Record times use a space between date and time, while the path format uses a literal
            /// T.
            /// </summary>
            public static string format = "dd.MM.yyyy HH:mm:ss";
            public UspdJournalData()
            {
                DateTimeFormat = format;
                Culture = CultureInfo.InvariantCulture;
            }
        }
        public class JournalData
        {
            [JsonProperty("time_start", Required = Required.Always)]
            [JsonConverter(typeof(UspdJournalData))]
            public DateTime TimeStart { get; set; }
            /// <summary>
            /// The end time is not converted and stays as received text.
            /// </summary>
            [JsonProperty("time_end", Required = Required.Always)]
            public String TimeEnd { get; set; }
            /// <summary>
            /// Required.Default lets the key be absent, in which case data stays null.
            /// </summary>
            [JsonProperty("data", Required = Required.Default)]
            public List<byte> data { get; set; }
        }
        public class EventData
        {
            public int status;
            /// <summary>
            /// The reply key here is lowercase "res", while archive replies use "Res".
            /// </summary>
            [JsonProperty("res")]
            public JournalData[] result;
        }
        public static EventData DeserializeJSON(string data_json)
        {
            try
            {
                return JsonConvert.DeserializeObject<EventData>(data_json);
            }
            catch (JsonSerializationException)
            {
                // Only shape errors map to null; malformed JSON throws to the caller.
                return null;
            }
        }
    }
}
