using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Carries tracing ids and type limits for one request; only RestrictedTypes can change after
    /// construction.
    /// </summary>
    public class RequestProperties
    {
        /// <summary>
        /// A correlation GUID that is logged with all log messages.  This can be used to correlate the log messages
        /// from this request with all log messages from other components involved in the request, all components
        /// that are configured with the same GUID.
        /// </summary>
        public Guid CorrelationId { get; }


        /// <summary>
        /// The name of this get request that appears in verbose trace logs and messages.
        /// </summary>
        public string Name { get; }


        /// <summary>
        /// Gets the restricts element types.
        /// </summary>
        /// <value>
        /// An enumerable type of restricted element types or an empty enumerable.
        /// </value>
        public IEnumerable<ReportElementType> RestrictedTypes { get; private set; } = Enumerable.Empty<ReportElementType>();

        /// <summary>
        /// Gets the request identifier.
        /// </summary>
        /// <value>
        /// The request identifier.
        /// </value>
        public Guid RequestId { get; } = Guid.NewGuid();

        /// <summary>
        /// Name and correlationId are stored as given; neither is checked for null or empty.
        /// </summary>
        public RequestProperties(Guid correlationId, string name)
        {
            CorrelationId = correlationId;
            Name = name;
        }

        /// <summary>
        /// Sets the restricted element types.
        /// </summary>
        /// <param name="restrictedTypes">The restricted types.</param>
        /// <exception cref="ArgumentNullException"><paramref name="restrictedTypes"/> is null. </exception>
        internal void SetRestrictedTypes(IEnumerable<ReportElementType> restrictedTypes)
        {
            // Null is rejected so RestrictedTypes stays enumerable; an empty sequence is accepted
            // and means no restricted types.
            RestrictedTypes = restrictedTypes ?? throw new ArgumentNullException(nameof(restrictedTypes));
        }
    }
}
