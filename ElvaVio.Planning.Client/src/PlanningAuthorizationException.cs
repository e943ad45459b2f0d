using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The exception thrown when authorization fails when using the PlanningService.
    /// </summary>
    [Serializable]
    public class PlanningAuthorizationException : PlanningClientException
    {
        /// <summary>
        /// Internal, so code outside this assembly cannot read it. Constructing this exception does
        /// not set the key, so MessageKey is null unless the key is passed to a messageKey
        /// constructor.
        /// </summary>
        internal const string ErrorKey = "error-authorization-failure";

        /// <summary>
        /// Constructs a new <see cref="PlanningAuthorizationException"/>.
        /// </summary>
        public PlanningAuthorizationException() : base() { }

        /// <summary>
        /// Constructs a new <see cref="PlanningAuthorizationException"/> with the specified message key.
        /// </summary>
        /// <param name="messageKey">The message key associated with the exception.</param>
        public PlanningAuthorizationException(string messageKey) : base(messageKey) { }

        /// <summary>
        /// Constructs a new <see cref="PlanningAuthorizationException"/> with the specified message and message key.
        /// </summary>
        /// <param name="message">The message associated with the exception.</param>
        /// <param name="messageKey">The message key associated with the exception.</param>
        public PlanningAuthorizationException(string message, string messageKey) : base(message, messageKey) { }

        /// <summary>
        /// Constructs a new <see cref="PlanningAuthorizationException"/> with the specified message and inner exception.
        /// </summary>
        /// <param name="message">The message associated with the exception.</param>
        /// <param name="inner">The inner exception associated with this exception.</param>
        public PlanningAuthorizationException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Constructs a new <see cref="PlanningAuthorizationException"/> from the specified serialization information and streaming context.
        /// </summary>
        /// <param name="info">The serialization information associated with this exception.</param>
        /// <param name="context">The streaming context associated with this exception.</param>
        protected PlanningAuthorizationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
