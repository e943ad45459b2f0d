/*
 * Exception type with the usual constructors for no message, a message, or a message plus inner
 * exception, marked serializable.
 */
using System;
using System.Runtime.Serialization;

namespace ElvaVio.OfficeConnect.DocumentModel {
    [Serializable]
    public class SheetLazyLoadException : Exception {
        public SheetLazyLoadException() {
        }

        public SheetLazyLoadException(string message)
            : base(message) {
        }

        public SheetLazyLoadException(string message, Exception inner)
            : base(message, inner) {
        }

        /// <summary>
        /// The runtime calls this when deserializing, and the base class restores the stored
        /// message and inner exception.
        /// </summary>
        protected SheetLazyLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }
}
