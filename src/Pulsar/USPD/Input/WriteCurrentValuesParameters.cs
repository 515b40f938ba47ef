using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Pulsar.USPD.Input.Types;

namespace Pulsar.USPD.Input
{
    /// <summary>
    /// Represents input data for WriteCurrentValues method.
    /// </summary>
    public sealed class WriteCurrentValuesParameters : BasicTaskParameters
    {
        /// <summary>
        /// List of values.
        /// </summary>
        [JsonIgnore]
        private readonly List<ValueToWrite> valuesToWrite;

        /// <summary>
        /// Initializes a new instance of the object.
        /// </summary>
        public WriteCurrentValuesParameters() :
            base(TaskType.WriteCurrent)
        {
            // Created before any value is added, so the list is never null when serialized.
            this.valuesToWrite = new List<ValueToWrite>();
        }

        /// <summary>
        /// Initializes a new instance of the object.
        /// </summary>
        /// <param name="values">List of values.</param>
        public WriteCurrentValuesParameters(IEnumerable<ValueToWrite> values) : this()
        {
            // No duplicate check here, unlike Add. Equality for ValueToWrite is reference equality
            // unless overridden.
            this.valuesToWrite.AddRange(values);
        }

        /// <summary>
        /// List of values.
        /// </summary>
        [JsonProperty("ValuesToWrite", Required = Required.Always)]
        public IEnumerable<ValueToWrite> ValuesToWrite
        {
            get
            {
                // Returns the live list, so casting and editing it bypasses the Add and Remove
                // checks.
                return this.valuesToWrite;
            }
        }
        
        /// <summary>
        /// Appends a value to a list.
        /// </summary>
        /// <param name="value">Value to append.</param>
        public void Add(ValueToWrite value)
        {
            // Skips a value already in the list. Because equality is by reference, two objects
            // with equal fields are both kept.
            if (!this.valuesToWrite.Contains(value))
                this.valuesToWrite.Add(value);
        }

        /// <summary>
        /// Appends a collection of values to a list.
        /// </summary>
        /// <param name="values">Collection of values to append.</param>
        public void AddRange(IEnumerable<ValueToWrite> values)
        {
            // Appends everything, duplicates included, unlike Add.
            this.valuesToWrite.AddRange(values);
        }

        /// <summary>
        /// Remove a value from a list.
        /// </summary>
        /// <param name="value">Value to remove.</param>
        public void Remove(ValueToWrite value)
        {
            // Remove deletes only the first matching occurrence.
            if (this.valuesToWrite.Contains(value))
                this.valuesToWrite.Remove(value);
        }
    }
}
