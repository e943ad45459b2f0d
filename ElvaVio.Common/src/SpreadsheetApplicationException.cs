/*
 * Serializable exception base whose constructors are all protected, so only subclasses can create
 * instances; each constructor passes its arguments to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace ElvaVio.Common
{
    [Serializable]
    public class SpreadsheetApplicationException : Exception
    {
        protected SpreadsheetApplicationException() { }
        protected SpreadsheetApplicationException(string message) : base(message) { }
        protected SpreadsheetApplicationException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Rebuilds the exception from serialized data; the Serializable attribute and this
        /// constructor work together.
        /// </summary>
        protected SpreadsheetApplicationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
