using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Represents the results of a user's interaction with a client via IElementSelectionClient.ShowElementSelection.
    /// </summary>
    public class ElementSelectionResult
    {
        /// <summary>
        /// True if the user accepted the selection, false if they cancelled.
        /// </summary>
        public bool Accepted { get; }

        /// <summary>
        /// When Accepted is true, a list of the ReportElementIdentities that were chosen by the user.
        /// </summary>
        public IEnumerable<ReportElementIdentity> AddedElements { get; }
        /// <summary>
        /// Like AddedElements, this is null when the result was built with the single-argument
        /// constructor.
        /// </summary>
        public IEnumerable<ReportElementIdentity> RemovedElements { get; }

        /// <summary>
        /// Used for a cancelled selection; both element lists stay null.
        /// </summary>
        public ElementSelectionResult(bool accepted)
        {
            Accepted = accepted;
        }

        public ElementSelectionResult(bool accepted, IEnumerable<ReportElementIdentity> addedElements, IEnumerable<ReportElementIdentity> removedElements)
            : this(accepted)
        {
            AddedElements = addedElements;
            RemovedElements = removedElements;
        }
    }
}
