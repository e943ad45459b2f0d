using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Applies a criteria operation in two steps, planning it first and then applying the plan.
    /// </summary>
    public interface ICriteriaUpdater
    {
        /// <summary>
        /// Works out what an update needs for the given options before any change is made.
        /// </summary>
        CriteriaOperationInfo GetOperationInfo(CriteriaProviderOptions options, ReportCriteria criteria);

        /// <summary>
        /// Expects the info returned by GetOperationInfo for the same criteria.
        /// </summary>
        void UpdateCriteria(ReportCriteria criteria, CriteriaOperationInfo helperInfo);
    }
}
