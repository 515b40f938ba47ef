using System.Collections.Generic;
using Newtonsoft.Json;

namespace Pulsar.USPD.Input
{
    /// <summary>
    /// Represents type for operations with Place Parameter.
    /// </summary>
    public class PlaceParameters : BasicPlaceParameters
    {
        /// <summary>
        /// Optional flags. List of flags.
        /// </summary>
        [JsonProperty("Options", Required = Required.Always)]
        public IEnumerable<string> Parameters
        {
            get
            {
                // Live flag list, serialized as "Options"; it is an empty array when no flags are
                // set.
                return this.options;
            }
        }
    }
}
