using System;
using System.Runtime.Serialization;

namespace ElvaVio.Common
{
    /// <summary>
    /// Thrown when XML read by the program doesn't have the expected elements, names or values.
    /// </summary>
    [Serializable]
    public class XmlFormatException : FormatException
    {
        public XmlFormatException()
        {
        }

        public XmlFormatException(string message)
            : base(message)
        {
        }

        public XmlFormatException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected XmlFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
