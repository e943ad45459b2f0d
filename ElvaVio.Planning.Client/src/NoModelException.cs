using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The exception thrown when the specified model could not be found.
    /// </summary>
    [Serializable]
    public class NoModelException : PlanningClientException
    {
        /// <summary>
        /// The error key for no model found
        /// </summary>
        public const string ErrorKey = "500";

        /// <summary>
        /// Constructs a new <see cref="NoModelException"/>.
        /// </summary>
        public NoModelException() : base() { }

        /// <summary>
        /// Constructs a new <see cref="NoModelException"/> with the specified message key.
        /// </summary>
        /// <param name="messageKey">The message key associated with the exception.</param>
        public NoModelException(string messageKey) : base(messageKey) { }

        /// <summary>
        /// Constructs a new <see cref="NoModelException"/> with the specified message and message key.
        /// </summary>
        /// <param name="message">The message associated with the exception.</param>
        /// <param name="messageKey">The message key associated with the exception.</param>
        public NoModelException(string message, string messageKey) : base(message, messageKey) { }

        /// <summary>
        /// Constructs a new <see cref="NoModelException"/> with the specified message and inner exception.
        /// </summary>
        /// <param name="message">The message associated with the exception.</param>
        /// <param name="inner">The inner exception associated with this exception.</param>
        public NoModelException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Constructs a new <see cref="NoModelException"/> from the specified serialization information and streaming context.
        /// </summary>
        /// <param name="info">The serialization information associated with this exception.</param>
        /// <param name="context">The streaming context associated with this exception.</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        protected NoModelException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
