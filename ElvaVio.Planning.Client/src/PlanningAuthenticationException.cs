using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The exception thrown when authentication fails when using the PlanningService.
    /// </summary>
    [Serializable]
    public class PlanningAuthenticationException : PlanningClientException
    {
        /// <summary>
        /// Internal, like the other key below. Neither key is set automatically: callers must pass
        /// one to a messageKey constructor, or MessageKey stays null.
        /// </summary>
        internal const string ErrorKey = "error-authentication-failure";
        /// <summary>
        /// This is a second key for the same exception type. MessageKey is what tells it apart from
        /// the general authentication failure, so code that checks the key must compare against
        /// both.
        /// </summary>
        internal const string InvalidCredentialsErrorKey = "invalid-credentials";

        /// <summary>
        /// Constructs a new <see cref="PlanningAuthenticationException"/>.
        /// </summary>
        public PlanningAuthenticationException() : base() { }

        /// <summary>
        /// Constructs a new <see cref="PlanningAuthenticationException"/> with the specified message key.
        /// </summary>
        /// <param name="messageKey">The message key associated with the exception.</param>
        public PlanningAuthenticationException(string messageKey) : base(messageKey) { }

        /// <summary>
        /// Constructs a new <see cref="PlanningAuthenticationException"/> with the specified message and message key.
        /// </summary>
        /// <param name="message">The message associated with the exception.</param>
        /// <param name="messageKey">The message key associated with the exception.</param>
        public PlanningAuthenticationException(string message, string messageKey) : base(message, messageKey) { }

        /// <summary>
        /// Constructs a new <see cref="PlanningAuthenticationException"/> with the specified message and inner exception.
        /// </summary>
        /// <param name="message">The message associated with the exception.</param>
        /// <param name="inner">The inner exception associated with this exception.</param>
        public PlanningAuthenticationException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Constructs a new <see cref="PlanningAuthenticationException"/> from the specified serialization information and streaming context.
        /// </summary>
        /// <param name="info">The serialization information associated with this exception.</param>
        /// <param name="context">The streaming context associated with this exception.</param>
        protected PlanningAuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
