using Pulsar.USPD.Input;
using Pulsar.USPD.Output;
using Pulsar.USPD.Output.Types;
using System.Collections.Generic;

namespace Pulsar.USPD.Clients
{
    /// <summary>
    /// Represents client to communicate with a server.
    /// </summary>
    public interface IUspdClient
    {
        /// <summary>
        /// Get labels for places.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        /// <returns>Collection of places information.</returns>
        IEnumerable<Place> GetPlaces(
            IEnumerable<BasicPlaceParameters> parameters);

        /// <summary>
        /// Get supported resource parameters for places.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        /// <returns>Collection of supported resource parameters.
        /// </returns>
        IEnumerable<ResourceParameter> GetResources(
            IEnumerable<BasicPlaceParameters> parameters);

        /// <summary>
        /// Get available connection parameters.
        /// </summary>
        /// <returns>Connection info.</returns>
        Connection GetConnections();

        /// <summary>
        /// Set task.
        /// </summary>
        /// <param name="parameters">Collectin of parameters.</param>
        /// <returns>Collection of task status and identifier.</returns>
        IEnumerable<SetTaskInfo> SetTasks(
            IEnumerable<BasicTaskParameters> parameters);

        /// <summary>
        /// Load events of a place.
        /// </summary>
        /// <param name="parameters">Place address.</param>
        /// <returns>Collection of event types.</returns>
        IEnumerable<SetTaskInfo> SetTasksEvent(
            IEnumerable<BasicPlaceParameters> parameters);

        /// <summary>
        /// Get task results.
        /// </summary>
        /// <param name="parameters">Collection of identifiers.</param>
        /// <returns>Collection of task results.</returns>
        IEnumerable<GetTaskInfo> GetTasks(
            IEnumerable<TasksIdsParameters> parameters);

        /// <summary>
        /// Same remote call as GetTasks, with results shaped as journal values; use it for tasks
        /// that read journals.
        /// </summary>
        IEnumerable<GetTaskInfoJournal> GetTasksJournal(
            IEnumerable<TasksIdsParameters> parameters);

        /// <summary>
        /// Cancel task execution.
        /// </summary>
        /// <param name="parameters">Collection of task identifiers.</param>
        /// <returns>Collection of task cancel results.</returns>
        IEnumerable<CancelTaskStatus> CancelTasks(
            IEnumerable<TasksIdsParameters> parameters);

        /// <summary>
        /// Provide authorization returning a session.
        /// </summary>
        /// <param name="login">User name.</param>
        /// <param name="password">Password.</param>
        /// <returns>Session result.</returns>
        bool CreateSession(string login, string password);

        /// <summary>
        /// Closes session.
        /// </summary>
        void CloseSession();

        /// <summary>
        /// Shows that this client with session.
        /// </summary>
        bool IsSession { get; }

        /// <summary>
        /// Returns false on any failure of a probe GetTasks call, not only on an expired session.
        /// </summary>
        bool CheckSession();
    }
}
