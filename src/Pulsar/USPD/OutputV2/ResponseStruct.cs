/*
 * Models the controller configuration read and written on the struct route: an address, named
 * properties, places with resources, and connections whose ports carry serial configs and their
 * device lists. GetStruct parses a reply through ResponseStruct.DeserializeJSON.
 * StructObject.ToString produces JSON that SetStruct can send back.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Pulsar.USPD.OutputV2
{
    class ResponseStruct
    {
        /// <summary>
        /// Has no trailing slash, unlike the other prefixes, since nothing is appended after it.
        /// </summary>
        public static String Prefix = "/api/v1/struct";
        public static StructObject DeserializeJSON(string data_json)
        {
            try
            {
                return JsonConvert.DeserializeObject<StructObject>(data_json);
            }
            catch (JsonSerializationException)
            {
                // Returns null only for shape errors; malformed JSON throws to the caller.
                return null;
            }
        }
    }
    public class Property
    {
        [JsonProperty("name")]
        public String Name { get; set; }
        [JsonProperty("value")]
        public String Value { get; set; }
    }
    public class Resource
    {
        [JsonProperty("param")]
        public String Param { get; set; }
        [JsonProperty("guid")]
        public String Guid { get; set; }
        [JsonProperty("dev_param")]
        public String DevParam { get; set; }
    }
    public class Place
    {
        [JsonProperty("address")]
        public String Address { get; set; }
        [JsonProperty("resources")]
        public List<Resource> Resources { get; set; }
    }
    /// <summary>
    /// Serial line settings for one port. Numeric keys missing from the reply stay 0.
    /// </summary>
    public class Config
    {
        [JsonProperty("speed")]
        public Int32 Speed { get; set; }
        [JsonProperty("data_bit")]
        public Int32 DataBit { get; set; }
        [JsonProperty("parity")]
        public Int32 Parity { get; set; }
        [JsonProperty("stop_bit")]
        public Int32 StopBit { get; set; }
        [JsonProperty("timeout")]
        public Int32 Timeout { get; set; }
        [JsonProperty("wait")]
        public Int32 Wait { get; set; }
        [JsonProperty("repeat")]
        public Int32 Repeat { get; set; }
        [JsonProperty("devices")]
        public List<Device> Devices { get; set; }
    }
    public class Device
    {
        /// <summary>
        /// The key here is uppercase "GUID", while Resource uses lowercase "guid".
        /// </summary>
        [JsonProperty("GUID")]
        public String Guid { get; set; }
        [JsonProperty("address")]
        public String Address { get; set; }
        [JsonProperty("device_type")]
        public Int32 DeviceType { get; set; }
    }
    public class Connection
    {
        [JsonProperty("port")]
        public Int32 Port { get; set; }
        [JsonProperty("configs")]
        public List<Config> Configs { get; set; }
    }
    public class StructObject
    {
        [JsonProperty("address")]
        public String Address { get; set; }
        [JsonProperty("properties")]
        public List<Property> Properties { get; set; }
        [JsonProperty("places")]
        public List<Place> Places { get; set; }
        [JsonProperty("connections")]
        public List<Connection> Connections { get; set; }
        /// <summary>
        /// Writes the same JsonProperty names it reads, so a parsed object round-trips; lists
        /// absent from the reply are written as null.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
