/*
 * An exception for a data adapter session that has timed out; each constructor passes its message,
 * inner exception or serialized state on to DataAdapterException.
 */
using System;
using System.Runtime.Serialization;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Thrown when the session of a data adapter has timed out.
    /// </summary>
    [Serializable]
    public class SessionTimeoutException : DataAdapterException
    {
        public SessionTimeoutException()
        {
        }

        public SessionTimeoutException(string message)
            : base(message)
        {
        }

        public SessionTimeoutException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Binary deserialization calls this constructor to rebuild the exception from its
        /// serialized state.
        /// </summary>
        protected SessionTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
