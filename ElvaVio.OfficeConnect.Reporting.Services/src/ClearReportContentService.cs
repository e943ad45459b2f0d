/*
 * Removes the report parts that intersect the selected locations and then clears the values those
 * parts held. Clear resolves the document and sheet and detects whether the selection touches
 * report groups or hierarchies; if it does, it asks the user to confirm breaking them. After that
 * it updates locations, and PerformActions removes the parts, together with hierarchies and groups
 * when confirmed, and passes the freed content locations to ClearContentHelper. Once past the
 * empty-input check, the clear-content timing event is completed in a finally block, so early
 * returns and exceptions also close it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class ClearReportContentService
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly IWorkbookClient workbookClient;
        private readonly DocumentManager documentManager;
        private readonly IUpdateLocationsService updateLocationsService;

        public ClearReportContentService(ISpreadsheetApplicationClient applicationClient, IWorkbookClient workbookClient,
            DocumentManager documentManager, IUpdateLocationsService updateLocationsService)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.updateLocationsService = updateLocationsService ?? throw new ArgumentNullException(nameof(updateLocationsService));
        }

        /// <summary>
        /// A null argument throws, while an empty sequence returns before any timing event is
        /// logged.
        /// </summary>
        public void Clear(IEnumerable<ILocationInfo> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            if (!locations.Any())
            {
                return;
            }

            var workbookFullName = workbookClient.FullName;
            try
            {
                TimingEventSource.Log.EventStarted(EventType.ClearReportContent, workbookFullName);

                if (!documentManager.TryGet(workbookClient.GetDocumentId(), out var document))
                {
                    return;
                }

                // Infos are keyed by group id, so a group reached through several selected
                // locations is stored once, with the last info for that group kept.
                var reportGroupInfos = new Dictionary<Guid, ReportGroupInfo>();
                var selectedLocations = workbookClient.LocationManager.GetLocations(locations);
                if (document != null && document.HasReportGroups())
                {
                    var values = ReportGroupInfo.GetReportGroupInfos(document, selectedLocations);
                    foreach (var info in values)
                    {
                        if (info?.Group != null)
                        {
                            reportGroupInfos[info.Group.Id] = info;
                        }
                    }
                }

                var breakGroupsAndHierarchies = false;
                // All locations are treated as belonging to the sheet of the first one.
                var sheet = document.GetSheet(locations.First().GetSheetInfo().SheetKey);

                var sheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();
                // A sheet that is not found or holds no report has no report content to clear.
                if (sheetDefinition == null)
                {
                    return;
                }

                var reportHierarchyService = new ReportHierarchyService(documentManager, workbookClient.LocationManager);

                var isHierarchyReport = reportHierarchyService.ContainsHierarchy(sheetDefinition, selectedLocations);

                var isGroupReport = reportGroupInfos.Any();
                // If the user cancels the prompt, the method returns before any location update or
                // removal, so the workbook is left unchanged.
                if (isHierarchyReport || isGroupReport)
                {
                    if (applicationClient.DialogClient.GetOkCancelInput(Strings.RemoveGroupsAndHierarchiesMessage))
                    {
                        breakGroupsAndHierarchies = true;
                    }
                    else
                    {
                        return;
                    }
                }

                updateLocationsService.Update(workbookFullName, false);

                PerformActions(sheet, locations, document, breakGroupsAndHierarchies, reportGroupInfos.Values);
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.ClearReportContent, workbookFullName);
            }
        }

        /// <summary>
        /// Only locations that intersect report parts on this sheet are acted on; when none
        /// intersect, nothing is removed or cleared.
        /// </summary>
        private void PerformActions(OfficeConnect.DocumentModel.Sheet sheet, IEnumerable<ILocationInfo> locations, Document document,
            bool breakGroupsAndHierarchies, IEnumerable<ReportGroupInfo> reportGroupInfos)
        {
            // Clear has already returned early when this definition is null, so it is used here
            // without a check.
            var reportDefinition = sheet.GetDefinition<ReportSheetDefinition>();

            var intersectingLocations = reportDefinition.GetIntersectingLocations(locations, workbookClient.FullName, sheet.Id);
            if (intersectingLocations.IsNullOrEmpty())
            {
                return;
            }

            var removedPartLocations = workbookClient.LocationManager.GetLocations(intersectingLocations);

            // Build RemoveReportPartsAction.
            var removeReportPartsAction = new RemoveReportPartsAction(documentManager, document,
                 workbookClient.LocationManager, removedPartLocations);

            // When breaking is confirmed, the hierarchy is removed first and then the combined
            // action runs; removeReportPartsAction is passed into that combined action, and in
            // both branches its RemovedContentLocations is read afterwards.
            if (breakGroupsAndHierarchies)
            {
                var removeReportGroupsAction =
                    new RemoveReportGroupsAction(documentManager, document, reportGroupInfos);
                var clearDesignElementsAction =
                    new ClearDesignElementsAction(removeReportPartsAction, removeReportGroupsAction);

                var removeHierarchyAction =
                    new RemoveHierarchyAction(documentManager, document, sheet, removedPartLocations);

                removeHierarchyAction.Execute();
                clearDesignElementsAction.Execute();
            }
            else
            {
                removeReportPartsAction.Execute();
            }

            // Values are cleared only at the locations the removal reports, and the five-argument
            // ClearContent applies that clear to the active worksheet.
            if (!removeReportPartsAction.RemovedContentLocations.IsNullOrEmpty())
            {
                ClearContentHelper.ClearContent(applicationClient, workbookClient, document, removeReportPartsAction.RemovedContentLocations, documentManager);
            }
        }
    }
}
