/*
 * One entry of Connection.Connections: numeric interface and connection type plus their
 * configurations.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Pulsar.USPD.Output
{
    public class ConnectionInfo
    {
        [JsonProperty("Interface", Required = Required.Always)]
        public int Interface { get; set; }

        [JsonProperty("ConnectionType", Required = Required.Always)]
        public int ConnectionType { get; set; }

        /// <summary>
        /// Required key, so a missing list fails deserialization instead of leaving null.
        /// </summary>
        [JsonProperty("Configuration", Required = Required.Always)]
        public IEnumerable<ConfigurationInfo>
            Configuration
        { get; set; }
    }
}
