namespace Pulsar.USPD.Input.Types
{
    /// <summary>
    /// Represents type of task.
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// Read current values.
        /// </summary>
        ReadCurrent = 1,

        /// <summary>
        /// Read archives from device.
        /// </summary>
        ReadArchivesFromDevice = 2,
        
        /// <summary>
        /// Read archives from USPD.
        /// </summary>
        ReadArchivesFromUspd = 3,

        /// <summary>
        /// Write current values.
        /// </summary>
        WriteCurrent = 4,

        /// <summary>
        /// Read journal entries from device.
        /// </summary>
        ReadJournal = 5
    }
}
