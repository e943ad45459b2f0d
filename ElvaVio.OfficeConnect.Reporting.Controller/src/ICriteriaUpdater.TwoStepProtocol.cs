using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Applies a criteria operation in two steps, planning it first and then applying the plan.
    /// </summary>
    /// <remarks>
    /// GetOperationInfo works out what an update needs for the given options before any change
    /// is made; UpdateCriteria expects the info returned by GetOperationInfo for the same criteria.
    /// Both are declared in ICriteriaUpdater.cs.
    /// </remarks>
    public partial interface ICriteriaUpdater
    {
    }
}
