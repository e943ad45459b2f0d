using System;
using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A position on an axis of a <see cref="ReportValueRequest"/>, such as one row.
    /// </summary>
    public class ReportCoordinate
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportCoordinate"/> class.
        /// </summary>
        /// <param name="criteria">The criteria of the coordinate.</param>
        public ReportCoordinate(ReportElementCriteria criteria)
        {
            this.Criteria = criteria ?? throw new ArgumentNullException(nameof(criteria));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportCoordinate"/> class.
        /// </summary>
        /// <param name="identities">The identities of the coordinate.</param>
        public ReportCoordinate(IEnumerable<ReportElementIdentity> identities)
            : this(new ReportElementCriteria(identities))
        {
        }

        /// <summary>
        /// Gets the criteria of the coordinate.
        /// </summary>
        public ReportElementCriteria Criteria { get; }
    }
}
