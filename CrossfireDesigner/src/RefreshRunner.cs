using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace CrossfireDesigner
{
    /// <summary>
    /// Runs the refreshes of the workbooks: the report values of the scope (sheets, or the rows or
    /// columns of the selection) are fetched through the workbook's data session, written into the
    /// cells, and the report's messages shown. One refresh runs per workbook at a time; closing the
    /// workbook cancels it.
    /// </summary>
    internal sealed class RefreshRunner : IRefreshRunner
    {
        private readonly ApplicationSession applicationSession;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly IReportMessageClient reportMessageClient;
        /// <summary>
        /// Holds one entry per workbook identity while its refresh runs. Having an entry is what
        /// IsRefreshInProgress reports and what makes CanRefresh false.
        /// </summary>
        private readonly ConcurrentDictionary<Identity, CancellationTokenSource> refreshes = new ConcurrentDictionary<Identity, CancellationTokenSource>();

        public RefreshRunner(ApplicationSession applicationSession, ISpreadsheetApplicationClient applicationClient, IReportMessageClient reportMessageClient)
        {
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.reportMessageClient = reportMessageClient ?? throw new ArgumentNullException(nameof(reportMessageClient));
        }

        public bool CanRefreshSelectedRange(IWorkbookClient workbookClient)
        {
            // At least one cell, row or column location must be selected. Other location kinds
            // don't count.
            return this.CanRefreshActiveSheet(workbookClient) && Cells(this.applicationClient.LocationProvider.GetSelectedLocations()).Any();
        }

        public bool CanRefreshSelectedSheets(IWorkbookClient workbookClient)
        {
            return this.CanRefresh(workbookClient) && ReportingSheets(workbookClient?.SelectedWorksheetClients).Any();
        }

        public bool CanRefreshActiveSheet(IWorkbookClient workbookClient)
        {
            // CanRefresh is false for a null workbook, so GetActiveWorksheetClient is never
            // reached on null.
            return this.CanRefresh(workbookClient) && ReportingSheets(new[] { workbookClient.GetActiveWorksheetClient() }).Any();
        }

        public bool CanRefreshLocations(IWorkbookClient workbookClient, IEnumerable<Location> locations)
        {
            return this.CanRefreshActiveSheet(workbookClient) && locations != null && locations.Any();
        }

        public Task RefreshSelectedRange(IWorkbookClient workbookClient)
        {
            if (!this.CanRefreshSelectedRange(workbookClient))
            {
                return Task.CompletedTask;
            }

            var sheetId = workbookClient.GetActiveWorksheetClient().GetSheetId();
            // The selection is read again here. It is not carried over from the check in
            // CanRefreshSelectedRange.
            return this.Refresh(workbookClient, ScopeOf(sheetId, Cells(this.applicationClient.LocationProvider.GetSelectedLocations()).ToList()));
        }

        public Task RefreshSelectedSheets(IWorkbookClient workbookClient)
        {
            return this.RefreshSheets(workbookClient, ReportingSheets(workbookClient?.SelectedWorksheetClients));
        }

        public Task RefreshSheets(IWorkbookClient workbookClient, IEnumerable<string> sheetNames)
        {
            // Null names throw. A null workbook does not: every client becomes null, is filtered
            // out, and the call returns a completed task.
            if (sheetNames == null)
            {
                throw new ArgumentNullException(nameof(sheetNames));
            }

            return this.RefreshSheets(workbookClient, ReportingSheets(sheetNames.Select(name => workbookClient?.GetWorksheetClient(name))));
        }

        public Task RefreshActiveSheet(IWorkbookClient workbookClient)
        {
            return this.RefreshSheets(workbookClient, ReportingSheets(new[] { workbookClient?.GetActiveWorksheetClient() }));
        }

        public Task RefreshWorkbook(IWorkbookClient workbookClient)
        {
            return this.RefreshSheets(workbookClient, ReportingSheets(workbookClient?.WorksheetClients));
        }

        public Task RefreshLocations(IWorkbookClient workbookClient, IEnumerable<Location> locations)
        {
            if (!this.CanRefreshLocations(workbookClient, locations))
            {
                return Task.CompletedTask;
            }

            var sheetId = workbookClient.GetActiveWorksheetClient().GetSheetId();
            return this.Refresh(workbookClient, ScopeOf(sheetId, Cells(locations.Select(l => l.LocationInfo)).ToList()));
        }

        public bool IsRefreshInProgress(IWorkbookClient workbookClient)
        {
            // A null workbook counts as not refreshing.
            return workbookClient != null && this.refreshes.ContainsKey(workbookClient.Identity);
        }

        public bool IsRefreshInProgress()
        {
            return !this.refreshes.IsEmpty;
        }

        public void CancelRefreshIfInProgress(Identity workbookIdentity)
        {
            // This only signals. The refresh itself removes its entry, in its finally block.
            if (workbookIdentity != null && this.refreshes.TryGetValue(workbookIdentity, out CancellationTokenSource cancellation))
            {
                cancellation.Cancel();
            }
        }

        /// <summary>
        /// Rows of the selected row and cell locations, or the columns when only columns are
        /// selected; the whole sheet when they mix.
        /// </summary>
        private static ReportScope ScopeOf(Guid sheetId, IList<CellLocationInfo> selection)
        {
            // Example: cells B3 and D3 plus row 7 give Rows {3, 7}. Columns C and E give Columns
            // {C, E}. Columns mixed with rows or cells set neither, which makes it a whole-sheet
            // refresh that also updates LastRefreshTime. An empty selection would count as
            // columns-only with an empty list, but every caller checks Any first.
            var scope = new ReportScope { SheetIds = new[] { sheetId } };
            if (selection.All(l => l is ColumnLocationInfo))
            {
                scope.Columns = selection.Select(l => l.CellAddress.Column).Distinct().ToList();
            }
            else if (!selection.Any(l => l is ColumnLocationInfo))
            {
                scope.Rows = selection.Select(l => l.CellAddress.Row).Distinct().ToList();
            }

            return scope;
        }

        /// <summary>
        /// The cells, rows and columns of the locations; a cell reference stands for the cell it
        /// refers to.
        /// </summary>
        private static IEnumerable<CellLocationInfo> Cells(IEnumerable<ILocationInfo> locations)
        {
            // A null input yields no cells. Locations that are neither cells nor cell references
            // are dropped.
            return (locations ?? Enumerable.Empty<ILocationInfo>())
                .Select(l => (l as CellReferenceLocationInfo)?.CellLocationInfo ?? l as CellLocationInfo)
                .Where(l => l != null);
        }

        private static IEnumerable<IWorksheetClient> ReportingSheets(IEnumerable<IWorksheetClient> worksheetClients)
        {
            // A protected sheet is skipped even when it is a reporting sheet, since its cells are
            // not written.
            return (worksheetClients ?? Enumerable.Empty<IWorksheetClient>()).Where(w => w != null && w.IsReportingSheet && !w.IsProtected);
        }

        private bool CanRefresh(IWorkbookClient workbookClient)
        {
            // The null check comes first, so the session and refresh lookups below always get a
            // workbook.
            if (workbookClient == null || !this.applicationSession.IsLoggedIn || this.IsRefreshInProgress(workbookClient))
            {
                return false;
            }

            var dataSession = this.applicationSession.GetDataSession(workbookClient.Identity);
            return dataSession != null && dataSession.IsValid && this.applicationSession.DocumentManager.GetDocument(workbookClient.GetDocumentId()) != null;
        }

        private Task RefreshSheets(IWorkbookClient workbookClient, IEnumerable<IWorksheetClient> worksheetClients)
        {
            // The ids are collected before the checks, so a sheet list with no reporting sheets
            // returns at once.
            var sheetIds = worksheetClients.Select(w => w.GetSheetId()).ToList();
            if (!this.CanRefresh(workbookClient) || sheetIds.Count == 0)
            {
                return Task.CompletedTask;
            }

            return this.Refresh(workbookClient, new ReportScope { SheetIds = sheetIds });
        }

        private async Task Refresh(IWorkbookClient workbookClient, ReportScope scope)
        {
            var cancellation = new CancellationTokenSource();
            // TryAdd closes the gap between CanRefresh and the start. If a refresh is already
            // running for this workbook, this call ends without doing anything.
            if (!this.refreshes.TryAdd(workbookClient.Identity, cancellation))
            {
                return;
            }

            try
            {
                var dataSession = this.applicationSession.GetDataSession(workbookClient.Identity);
                Document document = this.applicationSession.DocumentManager.GetDocument(workbookClient.GetDocumentId());
                // A single time stamp is used both by the label refresh and for LastRefreshTime,
                // so the two always match.
                DateTime refreshTime = DateTime.Now;
                var resultService = new ReportResultService(workbookClient.FullName, dataSession, document, new LabelRefreshService(dataSession, document, workbookClient, refreshTime));

                // The await comes back on Excel's thread (its synchronization context), where the
                // values are written, without screen updates.
                ReportRefreshResult result = await resultService.GetReportResult(scope, cancellation.Token);
                // If the workbook was closed while its values were fetched, nothing is written to
                // it.
                cancellation.Token.ThrowIfCancellationRequested();

                var presentationService = new ReportPresentationService(workbookClient, true, FeatureFlags.Instance.IsPresentationBatchingEnabled, ConfigurationInfo.PresentationBatchCellCount);
                this.applicationClient.ExecuteWithoutScreenUpdates(() =>
                {
                    foreach (SheetResult sheetResult in result.SheetResults)
                    {
                        // The token is passed on so the writing can also observe cancellation.
                        presentationService.Update(sheetResult, workbookClient.GetWorksheetClient(sheetResult.SheetId), cancellation.Token);
                    }
                });

                // A whole sheet's refresh is its last refresh, as its labels show; a refresh of some
                // rows or columns keeps the sheet's time.
                if (scope.Rows == null && scope.Columns == null)
                {
                    foreach (SheetResult sheetResult in result.SheetResults)
                    {
                        var definition = document.GetSheet(sheetResult.SheetId).GetDefinition<ReportSheetDefinition>();
                        definition.LastRefreshTime = refreshTime;
                        // After a whole-sheet refresh, the sheet counts as unchanged again.
                        definition.HasChanges = false;
                    }
                }

                if (result.Messages.Any())
                {
                    this.reportMessageClient.DisplayMessages(result.Messages, document, workbookClient, this.applicationClient);
                }
            }
            catch (OperationCanceledException)
            {
                // Only cancellation is caught. Any other exception reaches the caller's task after
                // the finally block.
                Logger.WriteVerbose("The refresh of " + workbookClient.FullName + " was cancelled.");
            }
            finally
            {
                // Removing the entry in finally means a failed or cancelled refresh does not block
                // the workbook from further refreshes.
                this.refreshes.TryRemove(workbookClient.Identity, out _);
                cancellation.Dispose();
                // Ribbon controls that depend on IsRefreshInProgress are evaluated again once the
                // refresh is over.
                this.applicationClient.RibbonClient.InvalidateAllControls();
            }
        }
    }
}
