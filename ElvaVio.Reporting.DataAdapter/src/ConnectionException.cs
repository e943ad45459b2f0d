using System;
using System.Runtime.Serialization;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Thrown when the data source can't be reached.
    /// </summary>
    [Serializable]
    public class ConnectionException : DataAdapterException
    {
        public ConnectionException()
        {
        }

        public ConnectionException(string message)
            : base(message)
        {
        }

        public ConnectionException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data. Serializable exceptions need this
        /// constructor to cross serialization boundaries.
        /// </summary>
        protected ConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
