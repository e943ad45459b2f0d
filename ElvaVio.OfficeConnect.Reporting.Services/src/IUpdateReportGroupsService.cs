using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Provides a service for updating <see cref="ReportGroupDefinition"/> structures.
    /// </summary>
    public interface IUpdateReportGroupsService
    {
        /// <summary>
        /// Returns true if the workbook client supports update service.
        /// </summary>
        /// <param name="workbookClient">WorkbookClient to check for update operation.</param>
        /// <returns>True if update operation is supported by this client and false otherwise.</returns>
        bool CanUpdateGroups(IWorkbookClient workbookClient);

        /// <summary>
        /// Checks if the workbook client contains any group elements to update or not.
        /// </summary>
        /// <param name="workbookClient">WorkbookClient to check for nonempty group elements.</param>
        /// <returns>True if group elements are present and false otherwise.</returns>
        bool ContainsGroups(IWorkbookClient workbookClient);

        /// <summary>
        /// Checks if there are any group elements on the specified sheets to update or not.
        /// </summary>
        /// <param name="workbookClient">WorkbookClient to check for nonempty group elements.</param>
        /// <param name="sheetIds">The sheet identifiers.</param>
        /// <returns>True if group elements are present and false otherwise</returns>
        bool ContainsGroups(IWorkbookClient workbookClient, IEnumerable<System.Guid> sheetIds);

        /// <summary>
        /// Executes the update service for the specified workbook client.
        /// </summary>
        /// <param name="workbookClient">The workbook client for which update will be performed.</param>
        void UpdateGroups(IWorkbookClient workbookClient);

        /// <summary>
        /// Executes the update service for the specified workbook client.
        /// </summary>
        /// <param name="workbookClient">The workbook client for which update will be performed.</param>
        /// <param name="reportScope">The report scope.</param>
        ReportScope UpdateGroups(IWorkbookClient workbookClient, ReportScope reportScope);

        /// <summary>
        /// Executes the update service for the specified report group deinitiion object.
        /// </summary>
        /// <param name="workbookClient">The workbook client for which update will be performed.</param>
        /// <param name="reportGroupInfo">The report group information.</param>
        ReportScope UpdateGroup(IWorkbookClient workbookClient, ReportGroupInfo reportGroupInfo);
    }
}
