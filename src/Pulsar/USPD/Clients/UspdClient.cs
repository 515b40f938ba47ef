using System;
using System.Collections.Generic;
using System.Linq;
using Pulsar.JsonRpc;
using Pulsar.USPD.Exceptions;
using Pulsar.USPD.Input;
using Pulsar.USPD.Input.Types;
using Pulsar.USPD.Output;
using Pulsar.USPD.Output.Types;

namespace Pulsar.USPD.Clients
{
    /// <summary>
    /// Represents client to communicate with a server.
    /// </summary>
    public sealed class UspdClient : IUspdClient
    {
        private readonly IJsonRpcClient rpcClient;
        private SessionInfoParameters sessionInfo;
        
        public UspdClient(IJsonRpcClient rpcClient)
        {
            this.rpcClient = rpcClient;
        }

        public bool CheckSession()
        {
            // Task id -1 serves only as a probe; the call is judged by whether it throws, not by
            // what it returns.
            var input = new TasksIdsParameters { Ids = new List<int> { -1 } };

            // Any exception counts as an invalid session, including transport failures, so false
            // does not always mean the session expired.
            try
            {
                this.GetTasks(new[] { input });
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Shows that this client with session.
        /// </summary>
        public bool IsSession
        {
            // True only after a successful CreateSession and before CloseSession. It does not
            // check the session with the server; CheckSession does that.
            get
            {
                if (this.sessionInfo != null)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Always throws. The five codes are the reserved JSON-RPC 2.0 errors, whose server message
        /// is kept. Any other code gets a generic message, but its code and data are kept.
        /// </summary>
        private void RaiseErrorException(IRpcError error)
        {
            switch(error.Code)
            {
                case -32700:
                case -32603:
                case -32602:
                case -32601:
                case -32600:
                    throw new RpcException(error.Code, error.Message,
                        error.Data);
                default:
                    throw new RpcException(error.Code, "Unknown server error",
                        error.Data);
            }
        }
        /// <summary>
        /// Execute RPC method with input parameters and session.
        /// </summary>
        /// <typeparam name="T">Result type.</typeparam>
        /// <param name="name">Remote function name.</param>
        /// <param name="parameters">Parameters to send to server.</param>
        /// <returns>Result of the remote function.</returns>
        private T ExecuteRpcMethod<T>(string name, IEnumerable<object> parameters)
        {
            // Parameters go out as one positional array, so their order in the collection is the
            // order the server sees.
            var method = this.rpcClient.Method(name).WithParameters(parameters);

            // Log handlers are copied onto each request as it is built, so changing them affects
            // only later calls.
            method.log_request = log_request;
            method.log_response = log_response;

            // The session is attached only after a successful login. Before that, and after
            // CloseSession, calls go out without it.
            if (this.sessionInfo != null)
                method = method.WithSession(this.sessionInfo);

            var result = method.Execute<T>();

            // An error response never returns a value; RaiseErrorException always throws.
            if (result.HasErrors)
                RaiseErrorException(result.Error);

            return result.Result;
        }
        public System.EventHandler log_request { get; set; }
        public System.EventHandler log_response { get; set; }
        /// <summary>
        /// Execute RPC method with session.
        /// </summary>
        /// <typeparam name="T">Result type.</typeparam>
        /// <param name="name">Remote function name.</param>
        /// <returns>Result of the remote function.</returns>
        private T ExecuteRpcMethod<T>(string name)
        {
            // This overload takes no parameters and does not copy the log handlers, so
            // GetConnections is not logged.
            var method = this.rpcClient.Method(name);

            if (this.sessionInfo != null)
                method = method.WithSession(this.sessionInfo);

            var result = method.Execute<T>();

            if (result.HasErrors)
                RaiseErrorException(result.Error);

            return result.Result;
        }

        /// <summary>
        /// Get labels for places.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        /// <returns>Collection of places information.</returns>
        public IEnumerable<Place> GetPlaces(
            IEnumerable<BasicPlaceParameters> parameters)
        {
            return this.ExecuteRpcMethod<IEnumerable<Place>>("GetPlaces",
                parameters);
        }

        /// <summary>
        /// Get supported resource parameters for places.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        /// <returns>Collection of supported resource parameters.
        /// </returns>
        public IEnumerable<ResourceParameter> GetResources(
            IEnumerable<BasicPlaceParameters> parameters)
        {
            return this.ExecuteRpcMethod<IEnumerable<ResourceParameter>>(
                "GetResources", parameters);
        }

        /// <summary>
        /// Get available connection parameters.
        /// </summary>
        /// <returns>Connection info.</returns>
        public Connection GetConnections()
        {
            return this.ExecuteRpcMethod<Connection>("GetConnections");
        }

        /// <summary>
        /// Set task.
        /// </summary>
        /// <param name="parameters">Collectin of parameters.</param>
        /// <returns>Collection of task status and identifier.</returns>
        public IEnumerable<Output.SetTaskInfo> SetTasks(
            IEnumerable<BasicTaskParameters> parameters)
        {
            return this.ExecuteRpcMethod<IEnumerable<Output.SetTaskInfo>>(
                "SetTasks", parameters);
        }

        /// <summary>
        /// Load events of a place.
        /// </summary>
        /// <param name="parameters">Place address.</param>
        /// <returns>Collection of event types.</returns>
        public IEnumerable<Output.SetTaskInfo> SetTasksEvent(
            IEnumerable<BasicPlaceParameters> parameters)
        {
            return this.ExecuteRpcMethod<IEnumerable<Output.SetTaskInfo>>(
                "SetTaskEvent", parameters);
        }

        /// <summary>
        /// Get task results.
        /// </summary>
        /// <param name="parameters">Collection of identifiers.</param>
        /// <returns>Collection of task results.</returns>
        public IEnumerable<GetTaskInfo> GetTasks(
            IEnumerable<TasksIdsParameters> parameters)
        {
            return this.ExecuteRpcMethod<IEnumerable<GetTaskInfo>>(
                "GetTasks", parameters);
        }

        /// <summary>
        /// Calls the same remote "GetTasks" method as GetTasks, but deserializes the result as
        /// journal entries; use it for journal task ids.
        /// </summary>
        public IEnumerable<GetTaskInfoJournal> GetTasksJournal(
            IEnumerable<TasksIdsParameters> parameters)
        {
            return this.ExecuteRpcMethod<IEnumerable<GetTaskInfoJournal>>(
                "GetTasks", parameters);
        }

        /// <summary>
        /// Cancel task execution.
        /// </summary>
        /// <param name="parameters">Collection of task identifiers.</param>
        /// <returns>Collection of task cancel results.</returns>
        public IEnumerable<CancelTaskStatus> CancelTasks(
            IEnumerable<TasksIdsParameters> parameters)
        {
            return this.ExecuteRpcMethod<IEnumerable<CancelTaskStatus>>(
                "CancelTasks", parameters);
        }

        /// <summary>
        /// Provide authorization returning a session.
        /// </summary>
        /// <param name="login">User name.</param>
        /// <param name="password">Password.</param>
        /// <returns>Session result.</returns>
        public bool CreateSession(string login, string password)
        {
            // This call also carries any existing session, because sessionInfo is not cleared
            // first.
            var result = this.ExecuteRpcMethod<List<LoginInfo>>("Login",
                new LoginParameters[]
                {
                    new LoginParameters()
                    {
                        UserName = login,
                        Password = password
                    }
                }).SingleOrDefault();

            // An empty reply leaves any earlier session in place.
            if (result == null)
                return false;

            // A denied login leaves any earlier session unchanged.
            if (result.Status == LoginStatus.Success)
                this.sessionInfo = new SessionInfoParameters()
                {
                    SessionId = result.SessionId
                };

            return (result.Status == LoginStatus.Success);
        }

        /// <summary>
        /// Closes session.
        /// </summary>
        public void CloseSession()
        {
            // Only forgets the session locally; no remote call is made.
            this.sessionInfo = null;
        }
    }
}
