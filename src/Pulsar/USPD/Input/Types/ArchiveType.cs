namespace Pulsar.USPD.Input.Types
{
    /// <summary>
    /// Represents type of an Archives.
    /// </summary>
    public enum ArchiveType
    {
        /// <summary>
        /// Read hourly archive.
        /// </summary>
        Hourly = 1,

        /// <summary>
        /// Read daily archive.
        /// </summary>
        Daily = 2,

        /// <summary>
        /// Read monthly archive.
        /// </summary>
        Monthly = 3,

        /// <summary>
        /// Read half hour archive (30 minutes interval).
        /// </summary>
        HalfHour = 4
    }
}
