using Pulsar.USPD.Input.Types;

namespace Pulsar.USPD.Input
{
    /// <summary>
    /// Represents input data for ReadArchivesValuesFromUspd method.
    /// </summary>
    public sealed class ReadArchivesValuesFromUspdParameters : BasicReadArchivesValuesParameters
    {
        /// <summary>
        /// Initializes a new instance of the object.
        /// </summary>
        public ReadArchivesValuesFromUspdParameters() : base(TaskType.ReadArchivesFromUspd)
        {
        }
    }
}
