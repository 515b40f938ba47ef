namespace Pulsar.USPD.Output.Types
{
    /// <summary>
    /// Represents status of performed login.
    /// </summary>
    public enum LoginStatus
    {
        /// <summary>
        /// Login was successful.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Login is failured.
        /// </summary>
        AccessDenied = 1,
    }
}
