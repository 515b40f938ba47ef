using System;

namespace Pulsar.USPD.Exceptions
{
    /// <summary>
    /// An exception that will be thrown by an RPC call. Use this exception
    /// to return meaningful error codes from JSON RPC endpoints.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class RpcException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RpcException"/> class.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="message">The message.</param>
        /// <param name="relatedData">The related custom error object if one
        /// is required.</param>
        public RpcException(int code, string message, object relatedData = null)
            : base(message)
        {
            // Code and RelatedData are set only here; the private setters keep them fixed for the
            // life of the exception.
            this.Code = code;
            // RelatedData may stay null when the caller has no extra error object to attach.
            this.RelatedData = relatedData;
        }

        /// <summary>
        /// Gets the code for this error.
        /// </summary>
        public int Code { get; private set; }

        /// <summary>
        /// Gets extra data related to this error.
        /// </summary>
        public object RelatedData { get; private set; }
    }
}
