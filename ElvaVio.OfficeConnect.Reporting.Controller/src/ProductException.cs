using System;
using System.Runtime.Serialization;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Base of the product's own errors whose message can be shown to the user as it is.
    /// </summary>
    [Serializable]
    public class ProductException : Exception
    {
        public ProductException()
        {
        }

        public ProductException(string message)
            : base(message)
        {
        }

        public ProductException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ProductException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
