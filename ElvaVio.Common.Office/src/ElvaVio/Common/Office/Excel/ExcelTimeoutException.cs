using System;
using System.Runtime.Serialization;

namespace ElvaVio.Common.Office.Excel
{
    /// <summary>
    /// Thrown by TryExecute and TryGet when Excel stayed busy or in edit mode for the whole
    /// timeout.
    /// </summary>
    [Serializable]
    public class ExcelTimeoutException : TimeoutException
    {
        public ExcelTimeoutException() : base("Excel did not accept the object model call before the timeout.")
        {
        }

        public ExcelTimeoutException(string message) : base(message)
        {
        }

        public ExcelTimeoutException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ExcelTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
