using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Represents a service that helps in controlling hierarchical reports.
    /// </summary>
    public interface IReportHierarchyService
    {
        /// <summary>
        /// Validates if the users can expand the report.
        /// </summary>
        /// <param name="session">DataSession containing created connection, used for getting reports.</param>
        /// <param name="refreshRunner">The refresh runner object.</param>
        /// <param name="workbookClient">Client that allows activation of dialogs, read only mode.</param>
        /// <param name="reportSheet">The report sheet.</param>
        /// <param name="locationsInfo">The locations information where the users placed a cursor for calling this service.</param>
        /// <returns>An instance to IBusinessRules type objects telling whether the operation can be completed or not.</returns>
        RuleResult CanExpand(
            DataSession session,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            ReportSheetDefinition reportSheet,
            IEnumerable<ILocationInfo> locationsInfo);

        /// <summary>
        /// Validates if the users can collapse the report.
        /// </summary>
        /// <param name="refreshRunner">The refresh runner object.</param>
        /// <param name="workbookClient">Client that allows activation of dialogs, read only mode.</param>
        /// <param name="reportSheet">The report sheet.</param>
        /// <param name="locationsInfo">The locations information where the users placed a cursor for calling this service.</param>
        /// <param name="session">DataSession containing created connection, used for getting reports.</param>
        /// <returns>An instance to IBusinessRules type objects telling whether the operation can be completed or not.</returns>
        RuleResult CanCollapse(
            DataSession session,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            ReportSheetDefinition reportSheet,
            IEnumerable<ILocationInfo> locationsInfo);

        /// <summary>
        /// Expands the report.
        /// </summary>
        /// <param name="session">DataSession containing created connection, used for getting reports.</param>
        /// <param name="refreshRunner">The refresh runner object.</param>
        /// <param name="workbookClient">Client that allows activation of dialogs, read only mode.</param>
        /// <param name="elementSelectionClient">The element selection client.</param>
        /// <param name="document">The document.</param>
        /// <param name="worksheetClient">The worksheet client.</param>
        /// <param name="reportSheet">The report sheet.</param>
        /// <param name="locationsInfo">The locations information where the users placed a cursor for calling this service.</param>
        /// <param name="options">The options.</param>
        void Expand(
            DataSession session,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            IElementSelectionClient elementSelectionClient,
            Document document,
            IWorksheetClient worksheetClient,
            ReportSheetDefinition reportSheet,
            IEnumerable<ILocationInfo> locationsInfo,
            HierarchyOptions options);

        /// <summary>
        /// Collapses the report.
        /// </summary>
        /// <param name="session">DataSession containing created connection, used for getting reports.</param>
        /// <param name="refreshRunner">The refresh runner object.</param>
        /// <param name="workbookClient">Client that allows activation of dialogs, read only mode.</param>
        /// <param name="document">The document.</param>
        /// <param name="worksheetClient">The worksheet client.</param>
        /// <param name="reportSheet">The report sheet.</param>
        /// <param name="locationsInfo">The locations information where the users placed a cursor for calling this service.</param>
        void Collapse(
            DataSession session,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            Document document,
            IWorksheetClient worksheetClient,
            ReportSheetDefinition reportSheet,
            IEnumerable<ILocationInfo> locationsInfo);

        /// <summary>
        /// Returns true if the workbook contains hierarchies.
        /// </summary>
        /// <param name="workbookClient">Client that allows activation of dialogs, read only mode.</param>
        /// <returns>True if hierarchical report is present.</returns>
        bool ContainsHierarchy(IWorkbookClient workbookClient);

        /// <summary>
        /// Returns true if the given sheets container hierarchies.
        /// </summary>
        /// <param name="workbookClient">Client that allows activation of dialogs, read only mode.</param>
        /// <param name="sheetIds">The sheet ids.</param>
        /// <returns>True if hierarchical report is present.</returns>
        bool ContainsHierarchy(IWorkbookClient workbookClient, IEnumerable<System.Guid> sheetIds);

        /// <summary>
        /// Returns true if the specified locations belong to a hierarchy.
        /// </summary>
        /// <param name="reportSheet">The report sheet.</param>
        /// <param name="locationsInfo">The locations information where the users placed a cursor for calling this service.</param>
        /// <returns>True if the current cell belongs to a hierarchy, false otherwise.</returns>
        bool ContainsHierarchy(ReportSheetDefinition reportSheet, IEnumerable<ILocationInfo> locationsInfo);

        /// <summary>
        /// Returns true if the specified locations belong to a hierarchy.
        /// </summary>
        /// <param name="reportSheet">The report sheet.</param>
        /// <param name="locations">The locations.</param>
        /// <returns>True if the current cell belongs to a hierarchy, false otherwise.</returns>
        bool ContainsHierarchy(ReportSheetDefinition reportSheet, IEnumerable<Location> locations);

        /// <summary>
        /// Removes the hierarchy.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="sheet">The sheet.</param>
        /// <param name="locationsInfo">The locations information where the users placed a cursor for calling this service.</param>
        void RemoveHierarchy(Document document, Sheet sheet, IEnumerable<ILocationInfo> locationsInfo);

        /// <summary>
        /// Removes the hierarchy.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="sheet">The sheet.</param>
        /// <param name="locations">The locations.</param>
        void RemoveHierarchy(Document document, Sheet sheet, IEnumerable<Location> locations);

        /// <summary>
        /// Updates all the hierarchies.
        /// </summary>
        /// <param name="session">The data session.</param>
        /// <param name="workbookClient">The workbook client.</param>
        /// <returns>The report messages.</returns>
        IEnumerable<ReportMessage> UpdateHierarchies(DataSession session, IWorkbookClient workbookClient);

        /// <summary>
        /// Updates all the hierarchies.
        /// </summary>
        /// <param name="session">The data session.</param>
        /// <param name="workbookClient">The workbook client.</param>
        /// <param name="worksheetClients">The worksheet clients.</param>
        /// <returns>The report messages.</returns>
        IEnumerable<ReportMessage> UpdateHierarchies(DataSession session, IWorkbookClient workbookClient, IEnumerable<IWorksheetClient> worksheetClients);

        /// <summary>
        /// Updates all the hierarchies.
        /// </summary>
        /// <param name="session">The data session.</param>
        /// <param name="workbookClient">The workbook client.</param>
        /// <param name="worksheetClient">The worksheet client.</param>
        /// <param name="reportScope">The report scope.</param>
        /// <returns>The update hierarchies result.</returns>
        UpdateHierarchiesResult UpdateHierarchies(DataSession session, IWorkbookClient workbookClient, IWorksheetClient worksheetClient, ReportScope reportScope);
    }
}
