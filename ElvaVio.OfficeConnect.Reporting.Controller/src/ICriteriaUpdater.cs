using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Defines interface for classes updating <see cref="ReportCriteria"/> based on other criteria attributes
    /// according to <see cref="CriteriaProviderOptions"/>.
    /// </summary>
    /// <remarks>
    /// Criteria updaters are used by <see cref="CriteriaProviderV3"/> to apply
    /// the corresponding <see cref="CriteriaProviderOptions"/> to report criteria.
    /// Use <see cref="CriteriaOperationInfo"/> to exchange data between methods <see cref="GetOperationInfo"/> and <see cref="UpdateCriteria"/>,
    /// see their documentation for details.<br />
    /// The interface is public: the actions (011) and services (013) pass updaters on.
    /// </remarks>
    public partial interface ICriteriaUpdater
    {
        /// <summary>
        /// Checks whether the operation corresponding to this updater should be executed based on the given criteria and options
        /// and collects necessary information for the operation.
        /// </summary>
        /// <param name="options">Report criteria options</param>
        /// <param name="criteria">Report criteria to modify</param>
        /// <returns>Struct with the corresponding information. If the operation is not required, <see cref="CriteriaOperationInfo.IsOperationRequired"/> should be <c>false</c></returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="criteria"/> is null</exception>
        CriteriaOperationInfo GetOperationInfo(CriteriaProviderOptions options, ReportCriteria criteria);

        /// <summary>
        /// Updates the given report criteria
        /// by applying one of or both
        /// <see cref="CriteriaProviderOptions"/>.<see cref="CriteriaProviderOptions.SuppressRestrictedTypeElements"/> or
        /// <see cref="CriteriaProviderOptions"/>.<see cref="CriteriaProviderOptions.BaselineColumns"/>
        /// </summary>
        /// <param name="criteria">Report criteria to modify</param>
        /// <param name="helperInfo">Information object returned by <see cref="GetOperationInfo"/> method</param>
        /// <exception cref="System.ArgumentNullException">One of <paramref name="criteria"/></exception>
        /// <exception cref="System.ArgumentException"><paramref name="helperInfo"/> is incompatible with the updater</exception>
        void UpdateCriteria(ReportCriteria criteria, CriteriaOperationInfo helperInfo);
    }
}
