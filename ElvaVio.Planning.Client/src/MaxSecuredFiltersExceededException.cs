using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The exception thrown when the number of filter combinations has hit the security limit.
    /// </summary>
    [Serializable]
    public class MaxSecuredFiltersExceededException : PlanningClientException
    {
        /// <summary>
        /// The key is internal, so code outside this assembly cannot read it. No constructor
        /// applies it automatically, so MessageKey holds this value only when a caller passes it
        /// in. The parameterless and (message, inner) constructors leave MessageKey null.
        /// </summary>
        internal const string ErrorKey = "maxSecuredDimFilterCombinationsReached";
        
        /// <summary>
        /// Constructs a new <see cref="MaxSecuredFiltersExceededException"/>.
        /// </summary>
        public MaxSecuredFiltersExceededException() : base() { }

        /// <summary>
        /// Constructs a new <see cref="MaxSecuredFiltersExceededException"/> with the specified message key.
        /// </summary>
        /// <param name="messageKey">The message key associated with the exception.</param>
        public MaxSecuredFiltersExceededException(string messageKey) : base(messageKey) { }

        /// <summary>
        /// Constructs a new <see cref="MaxSecuredFiltersExceededException"/> with the specified message and message key.
        /// </summary>
        /// <param name="message">The message associated with the exception.</param>
        /// <param name="messageKey">The message key associated with the exception.</param>
        public MaxSecuredFiltersExceededException(string message, string messageKey) : base(message, messageKey) { }

        /// <summary>
        /// Constructs a new <see cref="MaxSecuredFiltersExceededException"/> with the specified message and inner exception.
        /// </summary>
        /// <param name="message">The message associated with the exception.</param>
        /// <param name="inner">The inner exception associated with this exception.</param>
        public MaxSecuredFiltersExceededException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Constructs a new <see cref="MaxSecuredFiltersExceededException"/> from the specified serialization information and streaming context.
        /// </summary>
        /// <param name="info">The serialization information associated with this exception.</param>
        /// <param name="context">The streaming context associated with this exception.</param>
        protected MaxSecuredFiltersExceededException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
