namespace Pulsar.USPD.Output.Types
{
    /// <summary>
    /// Represents status of getting a task result.
    /// </summary>
    public enum GetTaskStatus
    {
        /// <summary>
        /// Task started and will be deleted after Lifetime is expired.
        /// </summary>
        TaskStartedAndWillBeDeletedAfterLifetimeIsExpired = 0,

        /// <summary>
        /// Task not exists.
        /// </summary>
        TaskNotExists = 1,

        /// <summary>
        /// Data returned and task will be still alive.
        /// </summary>
        DataReturnedAndTaskWillBeAlive = 2,

        /// <summary>
        /// Task not started yet.
        /// </summary>
        TaskNotStartedYet = 3
    }
}
