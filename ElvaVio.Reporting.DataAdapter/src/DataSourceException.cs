using System;
using System.Runtime.Serialization;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Thrown when the data source of an adapter fails or returns unusable data.
    /// </summary>
    [Serializable]
    public class DataSourceException : DataAdapterException
    {
        public DataSourceException()
        {
        }

        public DataSourceException(string message)
            : base(message)
        {
        }

        public DataSourceException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected DataSourceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
