namespace Pulsar.USPD.Output.Types
{
    /// <summary>
    /// Represents status of task canceling.
    /// </summary>
    public enum CancelTaskStatus
    {
        /// <summary>
        /// Task has been removed.
        /// </summary>
        Canceled = 0,

        /// <summary>
        /// Task not exists. This is not a mistake.
        /// </summary>
        NotFound = 1
    }
}
