using Pulsar.USPD.Input.Types;

namespace Pulsar.USPD.Input
{
    /// <summary>
    /// Represents input data for ReadArchivesValuesFromDevice method.
    /// </summary>
    public sealed class ReadArchivesValuesFromDeviceParameters : BasicReadArchivesValuesParameters
    {
        /// <summary>
        /// Initializes a new instance of the object.
        /// </summary>
        public ReadArchivesValuesFromDeviceParameters() : base(TaskType.ReadArchivesFromDevice)
        {
        }
    }
}
