using Newtonsoft.Json;
using Pulsar.JsonRpc.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pulsar.USPD.Input
{
    /// <summary>
    /// Journal request built on a place address. It sends Options as a string and Options2 as
    /// numeric flags; the string flag list from the base is not serialized here.
    /// </summary>
    public abstract class BasicReadJournalValuesParameters : BasicPlaceParameters
    {
        /// <summary>
        /// Holds list of supported options.
        /// </summary>
        protected readonly List<int> options2;

        protected BasicReadJournalValuesParameters()
        {
            // Numeric flags for "Options2"; the indexer keeps each number at most once.
            this.options2 = new List<int>();
        }

        /// <summary>
        /// This property should be used to setup optional flags.
        /// </summary>
        /// <param name="option2">Number of a flag.</param>
        /// <returns>Returns state of the flag.</returns>
        [JsonIgnore]
        public bool this[int option2]
        {
            get
            {
                return this.options2.Contains(option2);
            }
            set
            {
                if (value)
                {
                    // Repeated sets are ignored, so every number is serialized only once.
                    if (!this.options2.Contains(option2))
                        this.options2.Add(option2);
                }
                else if (this.options2.Contains(option2))
                    this.options2.Remove(option2);
            }
        }

        /// <summary>
        /// Optional flags. List of flags. Uses like bit array. 
        /// </summary>
        [JsonProperty("Options2", Required = Required.Always)]
        public IEnumerable<int> Parameters2
        {
            get
            {
                // Returns a copy, so callers cannot change the flags except through the indexer.
                return this.options2.ToArray();
            }
        }

        /// <summary>
        /// Read journal values from this datetime.
        /// </summary>
        [JsonProperty("DateStart", Required = Required.Always)]
        [JsonConverter(typeof(UspdDateTimeFormat))]
        public DateTime DateStart { get; set; }

        /// <summary>
        /// Count of values in a journal.
        /// </summary>
        [JsonProperty("Count", Required = Required.Always)]
        public int Count { get; set; }

        /// <summary>
        /// A task lifetime after its execution.
        /// </summary>
        [JsonProperty("Lifetime", Required = Required.Always)]
        public int Lifetime { get; set; }

        /// <summary>
        /// Optional flags.
        /// </summary>
        [JsonProperty("Options", Required = Required.Always)]
        public string Options { get; set; }
    }
}
