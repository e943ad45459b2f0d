using System;
using System.Runtime.Serialization;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// The report definition stored in a document could not be read.
    /// </summary>
    [Serializable]
    public class ReportDefinitionFormatException : Exception
    {
        /// <summary>
        /// Every instance carries the same resource message. Details of the cause travel only in
        /// the inner exception.
        /// </summary>
        public ReportDefinitionFormatException()
            : base(Strings.ReportDefinitionReadExceptionMessage)
        {
        }

        public ReportDefinitionFormatException(Exception innerException)
            : base(Strings.ReportDefinitionReadExceptionMessage, innerException)
        {
        }

        /// <summary>
        /// Needed so the [Serializable] exception can be rebuilt when it is deserialized.
        /// </summary>
        protected ReportDefinitionFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
