using System;
using System.Runtime.Serialization;

namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Thrown when the product's configuration is missing or invalid.
    /// </summary>
    [Serializable]
    public class ProductConfigurationException : Exception
    {
        public ProductConfigurationException()
        {
        }

        public ProductConfigurationException(string message)
            : base(message)
        {
        }

        public ProductConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor needed by a [Serializable] exception so it can be rebuilt when
        /// deserialized, for example across application domains.
        /// </summary>
        protected ProductConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
