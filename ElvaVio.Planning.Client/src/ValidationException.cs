using System;
using System.Runtime.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The exception thrown when a request or one of its parts is not valid and can't be sent.
    /// </summary>
    [Serializable]
    public class ValidationException : Exception
    {
        /// <summary>
        /// Constructs a new <see cref="ValidationException"/>.
        /// </summary>
        public ValidationException() : base() { }

        /// <summary>
        /// Constructs a new <see cref="ValidationException"/> with the specified message.
        /// </summary>
        /// <param name="message">The message associated with the exception.</param>
        public ValidationException(string message) : base(message) { }

        /// <summary>
        /// Constructs a new <see cref="ValidationException"/> with the specified message and inner exception.
        /// </summary>
        /// <param name="message">The message associated with the exception.</param>
        /// <param name="inner">The inner exception associated with this exception.</param>
        public ValidationException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Constructs a new <see cref="ValidationException"/> from the specified serialization information and streaming context.
        /// </summary>
        protected ValidationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
