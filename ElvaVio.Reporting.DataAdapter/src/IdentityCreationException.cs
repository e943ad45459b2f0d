using System;
using System.Runtime.Serialization;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Thrown when an identity can't be created from its XML form.
    /// </summary>
    [Serializable]
    public class IdentityCreationException : DataAdapterException
    {
        public IdentityCreationException()
        {
        }

        public IdentityCreationException(string message)
            : base(message)
        {
        }

        public IdentityCreationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data. Serializable exceptions need this
        /// constructor to cross serialization boundaries.
        /// </summary>
        protected IdentityCreationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
