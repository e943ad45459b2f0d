using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Provides a service for editing <see cref="ReportGroupDefinition"/>s.
    /// </summary>
    public interface IManageReportGroupsService
    {
        /// <summary>
        /// Determines whether the workbookClient has access to the report groups service.
        /// </summary>
        /// <param name="workbookClient">The workbook client.</param>
        bool CanEditGroups(IWorkbookClient workbookClient);

        /// <summary>
        /// Removes the specified report groups.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="reportGroupInfos">List of groups to be removed.</param>
        bool RemoveGroups(Document document, IEnumerable<ReportGroupInfo> reportGroupInfos);

        /// <summary>
        /// Removes the specified report groups.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="dialogClient">The dialog client.</param>
        /// <param name="reportGroupInfos">List of groups to be removed.</param>
        bool RemoveGroups(Document document, IEnumerable<ReportGroupInfo> reportGroupInfos, IDialogClient dialogClient);

        /// <summary>
        /// Exceutes enable and disable group elements operation.
        /// </summary>
        /// <param name="enableDisableInput">The enable / disable choice indicator.</param>
        /// <param name="reportGroupInfo">The report group info.</param>
        /// <param name="elementsToEnable">The elements to enable.</param>
        /// <param name="elementsToDisable">The elements to disable.</param>
        /// <returns>The enable / disable operation result.</returns>
        EditReportGroupResult EnableDisableGroupElements(
            EnableDisableGroupElementsInput enableDisableInput,
            ReportGroupInfo reportGroupInfo,
            IEnumerable<ElvaVio.Reporting.DataAdapter.ReportElementIdentity> elementsToEnable,
            IEnumerable<ElvaVio.Reporting.DataAdapter.ReportElementIdentity> elementsToDisable);
    }
}
