using PlanningElementType = ElvaVio.Reporting.DataAdapter.AP.PlanningElementType;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// The IPlanningElementIdentity.
    /// </summary>
    public interface IPlanningElementIdentity
    {
        /// <summary>
        /// ID
        /// </summary>
        int Id { get; }
        /// <summary>
        /// Is this <see cref="IPlanningElementIdentity"/> uncategorized
        /// </summary>
        bool IsUncategorized { get; }
        /// <summary>
        /// Report type; only one needed by report subsystem.
        /// </summary>
        ReportElementType ElementType { get; }
        /// <summary>
        /// Planning type; only needed to disambiguate Planning API calls
        /// </summary>
        PlanningElementType PlanningElementType { get; }
    }
}
