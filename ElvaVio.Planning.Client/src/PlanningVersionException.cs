using System;
using System.Runtime.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The exception thrown when the PlanningClient Api Version is not supported.
    /// </summary>
    [Serializable]
    public class PlanningVersionException : PlanningClientException
    {
        /// <summary>
        /// The error key for illegal version
        /// </summary>
        public const string IllegalApiVersionKey = "illegal-api-version";

        /// <summary>
        /// Constructs a new <see cref="PlanningVersionException"/>.
        /// </summary>
        public PlanningVersionException() : base() { }

        /// <summary>
        /// Constructs a new <see cref="PlanningVersionException"/> with the specified message key.
        /// </summary>
        /// <param name="messageKey">The message key associated with the exception.</param>
        public PlanningVersionException(string messageKey) : base(messageKey) { }

        /// <summary>
        /// Constructs a new <see cref="PlanningVersionException"/> with the specified message and inner exception.
        /// </summary>
        /// <param name="message">The message associated with the exception.</param>
        /// <param name="inner">The inner exception associated with this exception.</param>
        public PlanningVersionException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Constructs a new <see cref="PlanningVersionException"/> from the specified serialization information and streaming context.
        /// </summary>
        /// <param name="info">The serialization information associated with this exception.</param>
        /// <param name="context">The streaming context associated with this exception.</param>
        protected PlanningVersionException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Constructs a new <see cref="PlanningVersionException"/> with the specified message and message key.
        /// </summary>
        /// <param name="message">The message associated with the exception.</param>
        /// <param name="messageKey">The message key associated with the exception.</param>
        public PlanningVersionException(string message, string messageKey) : base(message, messageKey) { }
    }
}
