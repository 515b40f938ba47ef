/*
 * Model for current readings. CurrentData holds a reading time, a type tag and the value as text,
 * and ValueConvert turns that text into a typed .NET value through enDataType. DeserializeJSON
 * comes in two forms: an array for the current route, and a single item for a write reply.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Globalization;

namespace Pulsar.USPD.OutputV2
{
    public class ResponseCurrent
    {
        public static String Prefix = "/api/v1/current/";
        /// <summary>
        /// Parses date_time as day-first text with a space before the time, in invariant culture.
        /// </summary>
        private class UspdDateTimeFormat : IsoDateTimeConverter
        {
            public static string format = "dd.MM.yyyy HH:mm:ss";
            public UspdDateTimeFormat()
            {
                DateTimeFormat = format;
                base.Culture = CultureInfo.InvariantCulture;
            }
        }
        public class CurrentData
        {
            /// <summary>
            /// All three keys are Required.Always. A missing key raises JsonSerializationException,
            /// so DeserializeJSON returns null for the whole reply.
            /// </summary>
            [JsonProperty("date_time", Required = Required.Always)]
            [JsonConverter(typeof(UspdDateTimeFormat))]
            public DateTime datetime { get; set; }
            [JsonProperty("type_value", Required = Required.Always)]
            public String TypeValue { get; set; }
            [JsonProperty("value", Required = Required.Always)]
            public String Value { get; set; }
            [JsonIgnore]
            public object ValueConvert
            {
                get
                {
                    if (Value == null) return null;
                    try
                    {
                        // Tag "int" becomes "enint" and then TypeCode.Int32, so Value "42" becomes
                        // Int32 42; "word" maps to UInt16.
                        var type = (TypeCode)(enDataType)Enum.Parse(typeof(enDataType), "en" + TypeValue);
                        // The controller writes numbers with a dot, whatever the local culture.
                        return Convert.ChangeType(Value, type, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        // An unknown tag (ArgumentException) or text that does not parse, such as
                        // "abc" tagged int (FormatException), returns the raw string.
                        return Value;
                    }
                }
            }
            /// <summary>
            /// Has no JsonProperty, so it matches the key "Quality" and stays 0 when that key is
            /// absent.
            /// </summary>
            public Int32 Quality { get; set; }
            public static CurrentData DeserializeJSON(string data_json)
            {
                try
                {
                    return JsonConvert.DeserializeObject<CurrentData>(data_json);
                }
                catch (JsonSerializationException)
                {
                    return null;
                }
            }
        }
        public static CurrentData[] DeserializeJSON(string data_json)
        {
            try
            {
                return JsonConvert.DeserializeObject<CurrentData[]>(data_json);
            }
            catch (JsonSerializationException)
            {
                return null;
            }
        }
        /// <summary>
        /// Each member's value equals its TypeCode, so ValueConvert casts directly; the member
        /// names without "en" are the tags used on the wire.
        /// </summary>
        public enum enDataType
        {
            enbool = TypeCode.Boolean,
            enbyte = TypeCode.Byte,
            enword = TypeCode.UInt16,
            enint = TypeCode.Int32,
            enlong = TypeCode.Int64,
            endouble = TypeCode.Double,
            enfloat = TypeCode.Single,
            enstring = TypeCode.String,
        }
    }
}
