using System;
using System.Runtime.Serialization;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Thrown when the data source doesn't accept the user's credential.
    /// </summary>
    [Serializable]
    public class AuthenticationException : DataAdapterException
    {
        public AuthenticationException()
        {
        }

        public AuthenticationException(string message)
            : base(message)
        {
        }

        public AuthenticationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data. Serializable exceptions need this
        /// constructor to cross serialization boundaries.
        /// </summary>
        protected AuthenticationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
