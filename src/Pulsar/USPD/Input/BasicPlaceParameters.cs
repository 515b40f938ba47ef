using Newtonsoft.Json;
using System.Collections.Generic;

namespace Pulsar.USPD.Input
{
    /// <summary>
    /// Represents base class for parameters types with Place Parameter.
    /// </summary>
    public abstract class BasicPlaceParameters
    {
        /// <summary>
        /// Holds list of supported options.
        /// </summary>
        protected readonly List<string> options;

        /// <summary>
        /// Initializes a new instance of the object.
        /// </summary>
        protected BasicPlaceParameters()
        {
            // Holds flag names sent as "Options" by subclasses. The indexer keeps each name at
            // most once.
            this.options = new List<string>();
        }

        /// <summary>
        /// This property should be used to setup optional flags.
        /// </summary>
        /// <param name="option">Name a flag.</param>
        /// <returns>Returns state of the flag.</returns>
        [JsonIgnore]
        public bool this[string option]
        {
            get
            {
                // Matching is case-sensitive, using the default string comparison.
                return this.options.Contains(option);
            }
            set
            {
                if (value)
                {
                    // Setting true twice adds nothing, and clearing an absent flag does nothing,
                    // so the list never holds duplicates.
                    if (!this.options.Contains(option))
                        this.options.Add(option);
                }
                else
                    if (this.options.Contains(option))
                    this.options.Remove(option);
            }
        }

        /// <summary>
        /// Place's name. 
        /// </summary>
        [JsonProperty("Plc_address", Required = Required.Always)]
        public string Address { get; set; }
    }
}
