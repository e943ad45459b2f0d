using System;
using System.Runtime.Serialization;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Thrown when the element types of a result are inconsistent, such as two types with the same name.
    /// </summary>
    [Serializable]
    public class ElementTypeException : DataAdapterException
    {
        public ElementTypeException()
        {
        }

        public ElementTypeException(string message)
            : base(message)
        {
        }

        public ElementTypeException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected ElementTypeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
