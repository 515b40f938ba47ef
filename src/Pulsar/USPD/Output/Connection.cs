/*
 * Wraps the GetConnections reply; its single required "Connection" key holds the list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Pulsar.USPD.Output
{
    public class Connection
    {
        [JsonProperty("Connection", Required = Required.Always)]
        public IEnumerable<ConnectionInfo> Connections { get; set; }
    }
}
