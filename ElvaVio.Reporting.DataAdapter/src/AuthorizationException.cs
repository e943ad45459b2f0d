/*
 * Defines a serializable exception for a user who may not use the data source; each constructor
 * hands its arguments to DataAdapterException, so handlers catching that base also catch this.
 */
using System;
using System.Runtime.Serialization;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Thrown when the user isn't allowed to use the data source.
    /// </summary>
    [Serializable]
    public class AuthorizationException : DataAdapterException
    {
        public AuthorizationException()
        {
        }

        public AuthorizationException(string message)
            : base(message)
        {
        }

        public AuthorizationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which [Serializable] exception types need
        /// in order to cross serialization boundaries.
        /// </summary>
        protected AuthorizationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
