/*
 * Tracks, for each open workbook, the one worksheet whose report content cells are currently
 * highlighted, and applies or removes that fill formatting through a freshly built highlight
 * service. The dictionary keyed by workbook identity is the shared state: every public entry point
 * reads it to decide which sheet to clear or re-highlight, and the private Apply is the only path
 * that writes to it. When its update flag is set, Apply mirrors the on/off state into the sheet
 * definition's ShowContentIntersections flag; suppress, resume, the temporary
 * ExecuteWithoutFormatting wrappers and re-highlighting after a report definition change all leave
 * the flag unchanged. InvalidateWorkbook then rebuilds highlighting from that flag.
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
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using Identity = ElvaVio.Common.Identity;
using RangeFormat = ElvaVio.OfficeConnect.Reporting.Clients.Interfaces.RangeFormat;
namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class ReportHighlightViewModel: IReportHighlightViewModel
    {
        private readonly ApplicationSession applicationSession;
        private readonly ISpreadsheetApplicationClient applicationClient;
        /// <summary>
        /// Keyed by workbook identity, so a workbook can hold at most one highlighted sheet; the
        /// value holds that sheet's id and the formats that were written, which are needed later to
        /// undo them.
        /// </summary>
        private readonly Dictionary<Identity, HighlightStatus> existingSheetFormatting = new Dictionary<Identity, HighlightStatus>();
        public ReportHighlightViewModel(ApplicationSession applicationSession, ISpreadsheetApplicationClient applicationClient)
        {
            this.applicationSession = applicationSession ?? throw new ArgumentNullException("applicationSession");
            this.applicationClient = applicationClient ?? throw new ArgumentNullException("applicationClient");
            // Lets report definitions that are added or updated on a highlighted sheet be redrawn
            // at once.
            this.applicationSession.DocumentManager.SheetChanged += DocumentManagerSheetChanged;
        }
        public bool IsEnabled(IWorksheetClient worksheetClient)
        {
            if (worksheetClient == null) throw new ArgumentNullException("worksheetClient");
            var id = worksheetClient.GetSheetId();
            // Looks across all workbooks, not just the one that owns this sheet, and matches on
            // the sheet id alone.
            return existingSheetFormatting.Values.Any(v => v.SheetId == id);
        }
        public void Apply(IWorkbookClient workbookClient, bool isHighlightingActive)
        {
            if (workbookClient == null) throw new ArgumentNullException("workbookClient");
            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            if (worksheetClient == null) return;
            // The public call always records the new state in the document model, unlike the
            // internal callers.
            Apply(workbookClient, isHighlightingActive, true, worksheetClient);
        }
        private void Apply(IWorkbookClient workbookClient, bool isHighlightingActive, bool updateDocumentModel, IWorksheetClient worksheetClient)
        {
            // An unknown document returns before the try block, so the definition flag is not
            // touched either.
            if (!applicationSession.DocumentManager.TryGet(workbookClient.GetDocumentId(), out var document))
                return;
            var sheetId = worksheetClient.GetSheetId();
            var activeSheet = document.GetSheet(sheetId);
            if (activeSheet == null) return;
            var reportHighlightService = CreateService(workbookClient, document);
            var id = workbookClient.Identity;
            try
            {
                if (isHighlightingActive)
                {
                    // Highlighting the same sheet again does nothing; only a move to another sheet
                    // or a first highlight does any work.
                    if (existingSheetFormatting.TryGetValue(workbookClient.Identity, out var existingFormatting))
                    {
                        if (existingFormatting.SheetId != sheetId)
                        {
                            var previousAdaptiveSheet = workbookClient.GetWorksheetClient(existingFormatting.SheetId);
                            if (previousAdaptiveSheet != null)
                            {
                                // Clearing the old sheet first keeps the one-sheet-per-workbook
                                // rule and sets that sheet's stored flag to false.
                                Apply(workbookClient, false, true, previousAdaptiveSheet);
                            }

                            applicationClient.ExecuteAsBusy(() => {
                                existingSheetFormatting[id] = new HighlightStatus(sheetId, reportHighlightService.Apply(worksheetClient.GetExcelGridPresenter(), activeSheet));
                            });
                        }
                    }
                    else
                    {
                        applicationClient.ExecuteAsBusy(() => {
                            existingSheetFormatting[id] = new HighlightStatus(sheetId, reportHighlightService.Apply(worksheetClient.GetExcelGridPresenter(), activeSheet));
                        });
                    }
                }
                else
                {
                    // Turning highlighting off for a workbook with no recorded formatting changes
                    // no cells, but the finally block can still update the definition.
                    if (existingSheetFormatting.TryGetValue(id, out var existingFormatting)) {
                        applicationClient.ExecuteAsBusy(() => {
                            ClearHighlighting(workbookClient, worksheetClient, reportHighlightService, existingFormatting);
                        });
                        // The entry is dropped only after the clear has finished, so a clear that
                        // throws keeps the status for a later attempt.
                        existingSheetFormatting.Remove(id);
                    }
                }
            }
            finally
            {
                // Runs even when applying or clearing throws, so the definition follows the
                // requested state. The change event fires only on a real change: for example,
                // turning off a sheet whose flag is already false raises nothing.
                if (updateDocumentModel)
                {
                    var definition = activeSheet.GetDefinition<ReportSheetDefinition>();
                    var oldShowIntersections = definition.ShowContentIntersections;
                    definition.ShowContentIntersections = isHighlightingActive;
                    if (oldShowIntersections != isHighlightingActive)
                    {
                        applicationSession.DocumentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(document, activeSheet, DocumentChangeType.SheetDefinitionChanged));
                    }
                }
            }
        }
        /// <summary>
        /// The service returns the locations that the removed formatting leaves unused; they are
        /// dropped from the workbook's location manager only when there is at least one.
        /// </summary>
        private static void ClearHighlighting(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, IReportHighlightService reportHighlightService, HighlightStatus existingFormatting)
        {
            var obsoleteLocations = reportHighlightService.Clear(worksheetClient.GetExcelGridPresenter(), existingFormatting.Formatting);
            if (obsoleteLocations.Any())
            {
                workbookClient.LocationManager.RemoveLocations(obsoleteLocations);
            }
        }
        /// <summary>
        /// Works on a snapshot of the entries and empties the dictionary at the end. Entries whose
        /// workbook or sheet can no longer be found are skipped without clearing, while an entry
        /// whose document is not found ends the method early, leaving the remaining entries and the
        /// dictionary as they were.
        /// </summary>
        public void ClearAllFormatting()
        {
            var existingFormatting = existingSheetFormatting.ToArray();
            for (var i = 0; i < existingFormatting.Length; i++)
            {
                var status = existingFormatting[i].Value;
                var workbookClient = applicationClient.GetContainerClient(existingFormatting[i].Key);
                var worksheetClient = workbookClient?.GetWorksheetClient(status.SheetId);
                if (worksheetClient == null) continue;
                if (!applicationSession.DocumentManager.TryGet(workbookClient.GetDocumentId(), out var document))
                    return;
                var service = CreateService(workbookClient, document);
                applicationClient.ExecuteAsBusy(() => {
                    ClearHighlighting(workbookClient, worksheetClient, service, status);
                });
            }
            existingSheetFormatting.Clear();
        }
        /// <summary>
        /// Clears the cells directly, without the busy wrapper or a definition update; the entry is
        /// removed even when its sheet client no longer exists, but not when the document is not
        /// found.
        /// </summary>
        public void ClearWorkbookFormatting(IWorkbookClient workbookClient)
        {
            if (workbookClient == null) throw new ArgumentNullException("workbookClient");
            if (existingSheetFormatting.TryGetValue(workbookClient.Identity, out var existingFormatting))
            {
                var worksheetClient = workbookClient.GetWorksheetClient(existingFormatting.SheetId);
                if (worksheetClient != null)
                {
                    if (!applicationSession.DocumentManager.TryGet(workbookClient.GetDocumentId(), out var document))
                        return;
                    var service = CreateService(workbookClient, document);
                    ClearHighlighting(workbookClient, worksheetClient, service, existingFormatting);
                }
                existingSheetFormatting.Remove(workbookClient.Identity);
            }
        }
        /// <summary>
        /// Removes the cells' formatting but leaves ShowContentIntersections set, so
        /// ResumeFormatting can rebuild it from the definition.
        /// </summary>
        public void SuppressFormatting(IWorkbookClient workbookClient)
        {
            if (workbookClient == null) throw new ArgumentNullException("workbookClient");
            if (existingSheetFormatting.TryGetValue(workbookClient.Identity, out var existingFormatting))
            {
                var worksheetClient = workbookClient.GetWorksheetClient(existingFormatting.SheetId);
                if (worksheetClient != null)
                {
                    Apply(workbookClient, false, false, worksheetClient);
                }
            }
        }
        public void ResumeFormatting(IWorkbookClient workbookClient)
        {
            InvalidateWorkbook(workbookClient);
        }
        /// <summary>
        /// Temporarily removes the workbook's highlighting, whichever sheet holds it, while the
        /// action runs.
        /// </summary>
        public void ExecuteWithoutFormatting(IWorkbookClient workbookClient, Action action)
        {
            if (workbookClient == null) throw new ArgumentNullException("workbookClient");
            IWorksheetClient worksheetClient = null;
            if (existingSheetFormatting.TryGetValue(workbookClient.Identity, out var existingFormatting))
            {
                worksheetClient = workbookClient.GetWorksheetClient(existingFormatting.SheetId);
            }
            ExecuteWithoutFormattingInternal(workbookClient, worksheetClient, action);
        }
        public void ExecuteWithoutFormatting(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, Action action)
        {
            if (workbookClient == null) throw new ArgumentNullException("workbookClient");
            if (worksheetClient == null) throw new ArgumentNullException("worksheetClient");
            // Formatting is removed only when the highlighted sheet is the one given; otherwise
            // the action simply runs.
            if (!existingSheetFormatting.TryGetValue(workbookClient.Identity, out var existingFormatting) || !existingFormatting.SheetId.Equals(worksheetClient.GetSheetId()))
            {
                ExecuteWithoutFormattingInternal(workbookClient, null, action);
            }
            else
            {
                ExecuteWithoutFormattingInternal(workbookClient, worksheetClient, action);
            }
        }
        public void ExecuteWithoutFormatting(IWorkbookClient workbookClient, ReportScope scope, Action action)
        {
            if (workbookClient == null) throw new ArgumentNullException("workbookClient");
            if (scope == null) throw new ArgumentNullException("scope");
            IWorksheetClient worksheetClient = null;
            if (existingSheetFormatting.TryGetValue(workbookClient.Identity, out var existingFormatting))
            {
                // A scope without sheet ids covers the whole workbook; otherwise the highlighted
                // sheet must be one of the listed ids.
                if (scope.SheetIds.IsNullOrEmpty() || scope.SheetIds.Contains(existingFormatting.SheetId))
                {
                    worksheetClient = workbookClient.GetWorksheetClient(existingFormatting.SheetId);
                }
            }
            ExecuteWithoutFormattingInternal(workbookClient, worksheetClient, action);
        }
        /// <summary>
        /// A null worksheet means nothing needs removing. Otherwise the highlighting is cleared,
        /// the action runs, and the finally block re-applies it even if the action throws; neither
        /// step changes the definition flag.
        /// </summary>
        private void ExecuteWithoutFormattingInternal(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, Action action)
        {
            if (action == null) throw new ArgumentNullException("action");
            if (worksheetClient == null)
            {
                action();
            }
            else
            {
                Apply(workbookClient, false, false, worksheetClient);
                try
                {
                    action();
                }
                finally
                {
                    Apply(workbookClient, true, false, worksheetClient);
                }
            }
        }
        /// <summary>
        /// Re-highlights from the document model: scanning sheets in client order, it switches
        /// highlighting to a flagged sheet that differs from the currently highlighted one, or
        /// highlights the first flagged sheet when none is highlighted yet.
        /// </summary>
        public void InvalidateWorkbook(IWorkbookClient workbookClient)
        {
            if (workbookClient == null) throw new ArgumentNullException("workbookClient");
            if (!applicationSession.DocumentManager.TryGet(workbookClient.GetDocumentId(), out var document))
                return;
            foreach(var sheetClient in workbookClient.WorksheetClients)
            {
                var sheetId = sheetClient.GetSheetId();
                var activeSheet = document.GetSheet(sheetId);
                var updatedDefinition = activeSheet?.GetDefinition<ReportSheetDefinition>();
                if (updatedDefinition?.ShowContentIntersections == true)
                {
                    if (existingSheetFormatting.TryGetValue(workbookClient.Identity, out var existingFormatting))
                    {
                        if (existingFormatting.SheetId != sheetId)
                        {
                            var previousAdaptiveSheet = workbookClient.GetWorksheetClient(existingFormatting.SheetId);
                            if (previousAdaptiveSheet != null)
                            {
                                // Passing true here writes false into the previous sheet's
                                // definition, so only one sheet of the workbook stays flagged.
                                Apply(workbookClient, false, true, previousAdaptiveSheet);
                            }
                            // The new sheet's flag is already true, so the model is not updated
                            // again.
                            Apply(workbookClient, true, false, sheetClient);
                            break;
                        }
                    }
                    else
                    {
                        Apply(workbookClient, true, false, sheetClient);
                        break;
                    }
                }
            }
            // Reached whenever the document is found, so the ribbon button is refreshed even when
            // nothing changed.
            applicationClient.RibbonClient.InvalidateAdaptiveCellsButton();
        }
        private void DocumentManagerSheetChanged(object sender, SheetChangedEventArgs e)
        {
            // Only report definition changes that carry locations can alter which cells need
            // highlighting.
            if (!(e is ReportDefinitionChangedEventArgs args) || args.Locations.IsNullOrEmpty())
                return;
            if (args.ChangeType != ReportDefinitionChangeType.Added && args.ChangeType != ReportDefinitionChangeType.Updated)
                return;
            // Matches the first entry whose highlighted sheet has the changed sheet's id; if none
            // matches, FirstOrDefault returns a default pair with null key and value, which the
            // check below rejects.
            var formatted = existingSheetFormatting.FirstOrDefault(f => f.Value.SheetId == e.Sheet.Id);
            if (formatted.Key != null && formatted.Value != null)
            {
                var workbookClient = applicationClient.GetContainerClient(formatted.Key);
                var worksheetClient = workbookClient.GetWorksheetClient(formatted.Value.SheetId);
                // Clearing and then re-applying with model updates turned off redraws the
                // highlight for the new locations without touching ShowContentIntersections.
                Apply(workbookClient, false, false, worksheetClient);
                Apply(workbookClient, true, false, worksheetClient);
            }
        }
        /// <summary>
        /// A new service is built for each operation, bound to this workbook's location manager and
        /// full name and to the element and label fill colours from settings.
        /// </summary>
        private IReportHighlightService CreateService(IWorkbookClient workbookClient, Document document)
        {
            return new ReportHighlightService(applicationClient,
                                              workbookClient.LocationManager,
                                              new UpdateLocationsService(workbookClient.LocationManager, applicationSession.DocumentManager, document),
                                              workbookClient.FullName,
                                              SettingsProxy.ElementCellsFillColor,
                                              SettingsProxy.LabelCellsFillColor);
        }
        /// <summary>
        /// Keeps a copy of the formats written to one sheet so they can be cleared later.
        /// </summary>
        private class HighlightStatus
        {
            private readonly Dictionary<RangeFormat, List<FormatLocation>> formats;
            public Guid SheetId { get; }
            public ILookup<RangeFormat, FormatLocation> Formatting =>
            formats.SelectMany(f => f.Value.Select(x => new { Key = f.Key, Value = x })).ToLookup(x => x.Key, x => x.Value);
            public HighlightStatus(Guid sheetId, ILookup<RangeFormat, FormatLocation> formatting)
            {
                SheetId = sheetId;
                // Copies each group into its own list so the status does not depend on the lookup
                // it was given.
                this.formats = formatting.ToDictionary(x => x.Key, x => x.ToList());
            }
        }
    }
}
