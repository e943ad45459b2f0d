using System;
using System.Runtime.Serialization;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// The base exception of the data-adapter layer. DataAdapter passes it, and every exception derived from it, to the caller unchanged.
    /// </summary>
    [Serializable]
    public class DataAdapterException : Exception
    {
        public DataAdapterException()
        {
        }

        public DataAdapterException(string message)
            : base(message)
        {
        }

        public DataAdapterException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected DataAdapterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
