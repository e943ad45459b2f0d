/*
 * An exception type derived from ProductException whose constructors pass their message and inner
 * exception straight to the base class and add no state of their own.
 */
using System;
using System.Linq;


using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;

using System.Runtime.Serialization;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// The attribute works with the protected serialization constructor below so that instances can
    /// be serialized.
    /// </summary>
    [Serializable()]
    public class ElementAccessException : ProductException
    {
        public ElementAccessException() : base() { }

        public ElementAccessException(string message) : base(message) { }

        /// <summary>
        /// Use this overload when wrapping a caught exception, so that the original stays reachable
        /// as the inner exception.
        /// </summary>
        public ElementAccessException(string message, System.Exception inner) : base(message, inner) { }

        // A constructor needed for serialization when an exception propagates from a remoting server to the client.
        protected ElementAccessException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

    }

}
