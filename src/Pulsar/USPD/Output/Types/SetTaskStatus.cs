namespace Pulsar.USPD.Output.Types
{
    /// <summary>
    /// Represents status of a task creation.
    /// </summary>
    public enum SetTaskStatus
    {
        /// <summary>
        /// Task started.
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Place name and parameter do not exist.
        /// </summary>
        ParameterDoesNotExist = 1,

        /// <summary>
        /// Unable create new task.
        /// </summary>
        UnableToAssign = 2,

        /// <summary>
        /// Unable create new task because device is not configured.
        /// </summary>
        ConfigurationProblems = 3
    }
}
