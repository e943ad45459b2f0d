using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;

using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Represents user selections and report state needed for replacing report elements.
    /// </summary>
    public sealed class ReplaceActionInput
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReplaceActionInput"/> class.
        /// </summary>
        /// <param name="existingIdentities">The report elements identities that need to be replaced when <see cref="ReplaceSelectedAction"/> is called.</param>
        /// <param name="newIdentities">The new report elements identities to replace with when <see cref="ReplaceSelectedAction"/> is called.</param>
        /// <param name="reportElementResultProvider">
        /// Allows the <see cref="ReplaceActionInput"/> to obtain the resolved version of identities that might not be resolved.
        /// </param>
        /// <param name="dataInstance">The data instance where entity identities added by <see cref="ReplaceSelectedAction"/> will be filtered by.</param>
        public ReplaceActionInput(IEnumerable<EntityIdentity> existingIdentities, IEnumerable<EntityIdentity> newIdentities, IReportElementResultProvider reportElementResultProvider, DataInstance dataInstance)
        {
            // All four inputs are required, but an empty identity sequence is accepted.
            this.ExistingIdentities = existingIdentities ?? throw new ArgumentNullException(nameof(existingIdentities));
            this.NewIdentities = newIdentities ?? throw new ArgumentNullException(nameof(newIdentities));
            this.ReportElementResultProvider = reportElementResultProvider ?? throw new ArgumentNullException(nameof(reportElementResultProvider));
            // Unlike the other properties, DataInstance has a public setter, so null can still be
            // assigned after construction.
            this.DataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
        }

        /// <summary>
        /// Gets the report elements identities that need to be replaced when <see cref="ReplaceSelectedAction"/> is called.
        /// </summary>
        public IEnumerable<EntityIdentity> ExistingIdentities { get; private set; }

        /// <summary>
        /// Gets the new report elements identities to replace with when <see cref="ReplaceSelectedAction"/> is called.
        /// </summary>
        public IEnumerable<EntityIdentity> NewIdentities { get; private set; }

        /// <summary>
        /// Gets an object that allows the <see cref="ReplaceActionInput"/> to obtain the resolved version of identities that might not be resolved.
        /// </summary>
        public IReportElementResultProvider ReportElementResultProvider { get; private set; }

        /// <summary>
        /// Gets the data instance where entity identities added by <see cref="ReplaceSelectedAction"/> will be filtered by.
        /// </summary>
        public DataInstance DataInstance { get; set; }
    }
}
