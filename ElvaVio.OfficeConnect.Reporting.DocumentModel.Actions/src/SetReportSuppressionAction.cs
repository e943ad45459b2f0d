/*
 * Applies a report's row and column suppression settings to the spreadsheet by hiding or showing
 * whole rows and columns. Both the static Execute and ExecuteInternal lead to
 * SetSuppressionForSheets. That method records the on/off state on the ReportDocumentDefinition,
 * copies the report-wide flags into static fields and processes each unprotected worksheet. For
 * each reporting sheet, criteria-cell values are read over the range covering the report cells,
 * each row and column is judged, suppression chains between parts are resolved, and the worksheet
 * client's visibility is updated. Only ExecuteInternal raises DocumentChanged, and revert is not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class SetReportSuppressionAction : ReversibleAction
    {
        private readonly DocumentManager documentManager;
        private readonly IWorkbookClient workbookClient;

        /// <summary>
        /// Report-wide defaults shared by all instances and static calls. SetSuppressionForSheets
        /// overwrites them before any sheet is evaluated, and AddResult reads them through
        /// ShouldSuppress.
        /// </summary>
        private static bool suppressZeroRows;
        private static bool suppressBlankRows;
        private static bool suppressZeroColumns;
        private static bool suppressBlankColumns;

        private readonly bool isSuppressActive;

        public SetReportSuppressionAction(DocumentManager documentManager, IWorkbookClient workbookClient, bool isSuppressActive)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.isSuppressActive = isSuppressActive;
        }

        /// <summary>
        /// Works on a supplied document and worksheet clients instead of resolving them through the
        /// workbook, and it raises no DocumentChanged event.
        /// </summary>
        public static ActionResult Execute(Document document, IEnumerable<IWorksheetClient> worksheetClients, bool isSuppressActive)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            if (worksheetClients.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(worksheetClients));
            }

            return SetSuppressionForSheets(document, worksheetClients, isSuppressActive);
        }

        protected override ActionResult ExecuteInternal()
        {
            // The workbook's document id selects the document. A missing document, or one without
            // sheets, fails before any worksheet is touched.
            var document = documentManager.GetDocument(workbookClient.GetDocumentId());

            if (document == null || document.Sheets.Count == 0)
            {
                return ActionResult.Failed;
            }

            // Only worksheets that map to a sheet in this document are passed on.
            var result = SetSuppressionForSheets(document, workbookClient.WorksheetClients.Where(c => document.GetSheet(c.GetSheetId()) != null), isSuppressActive);

            // The change event is raised only on success.
            if (result == ActionResult.Success)
            {
                documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(document, document.Sheets, DocumentChangeType.SuppressionChanged));
            }

            return result;
        }

        protected override ActionResult RevertInternal()
        {
            // Not reversible. To show hidden rows and columns again, execute another instance with
            // isSuppressActive set to false, which shows every report row and column.
            throw new NotSupportedException();
        }

        private static ActionResult SetSuppressionForSheets(Document document, IEnumerable<IWorksheetClient> worksheetClients, bool isSuppressActive)
        {
            // We had a scenario where the document is at "loading" state and the older code for some reason was reading suppression flags from 
            // ReportDefintion, but this should be set at the stage and hence adding this extra check here to just fail gracefully.
            var reportDefinition = document.GetDefinition<ReportDocumentDefinition>();
            if (reportDefinition == null)
            {
                return ActionResult.Failed;
            }    

            reportDefinition.AreLocationsHidden = isSuppressActive;

            // Each flag tests one bit of the Suppressions mask. For example, a mask holding
            // ZeroRows and BlankColumns sets only suppressZeroRows and suppressBlankColumns.
            suppressZeroRows = (reportDefinition.Suppressions & ReportSuppressions.ZeroRows) != 0;
            suppressBlankRows = (reportDefinition.Suppressions & ReportSuppressions.BlankRows) != 0;
            suppressZeroColumns = (reportDefinition.Suppressions & ReportSuppressions.ZeroColumns) != 0;
            suppressBlankColumns = (reportDefinition.Suppressions & ReportSuppressions.BlankColumns) != 0;

            // Protected worksheets are skipped, so their visibility is left unchanged.
            foreach (var worksheetClient in worksheetClients.Where(c => !c.IsProtected))
            {
                SetSheetSuppressionState(document, worksheetClient, isSuppressActive);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Resolve all the suppressed locations that need to be set to hidden in the actual spreadsheet.
        /// </summary>
        private static void SetSheetSuppressionState(Document document, IWorksheetClient worksheetClient, bool isSuppressActive)
        {
            if (worksheetClient == null || !worksheetClient.IsReportingSheet)
            {
                return;
            }

            var sheet = document.GetSheet(worksheetClient.GetSheetId());
            if (sheet == null)
            {
                return;
            }

            var reportCells = new ReportCellProvider().GetReportCells(sheet);

            // The range limits which grid values are fetched below.
            var reportCellsRangeInfo = GetReportCellsRangeInfo(reportCells);
            if (reportCellsRangeInfo.IsEmpty)
            {
                return;
            }

            // Turning suppression on hides what the current values would suppress; turning it off
            // also shows every row and column of the report cells.
            var suppressedCellAddresses = GetSuppressedAddresses(sheet, reportCells, worksheetClient.GetGridValueProvider(reportCellsRangeInfo));

            if (isSuppressActive)
            {
                // Only the addresses judged suppressed are passed, and this branch makes nothing
                // visible.
                worksheetClient.SetVisibility(suppressedCellAddresses, visible: false);
            }
            else
            {
                // Rows are keyed as (row, 0) and columns as (0, column), matching the keys
                // AddResult builds. For example, a report cell at (5, 3) adds (5, 0) and (0, 3).
                // Distinct then drops the repeats from cells that share a row or column.
                var reportAddresses = reportCells.Where(c => c != null)
                    .SelectMany(c => new[] { new CellAddress(c.CellAddress.Row, 0), new CellAddress(0, c.CellAddress.Column) });
                worksheetClient.SetVisibility(suppressedCellAddresses.Concat(reportAddresses).Distinct().ToList(), visible: true);
            }
        }

        /// <summary>
        /// Computes the bounding box of the non-null cells. For cells at (2, 1), (4, 7) and (3, 0)
        /// it gives rows 2 to 4 and columns 0 to 7. With no non-null cell, all four bounds stay 0.
        /// </summary>
        private static RangeInfo GetReportCellsRangeInfo(IEnumerable<ReportCell> cells)
        {
            var minRow = 0;
            var minColumn = 0;
            var maxRow = 0;
            var maxColumn = 0;

            var first = true;
            foreach (var cell in cells)
            {
                if (cell == null)
                {
                    continue;
                }

                // The first non-null cell seeds all four bounds, so later comparisons start from a
                // real address.
                if (first)
                {
                    minRow = cell.CellAddress.Row;
                    maxRow = cell.CellAddress.Row;
                    minColumn = cell.CellAddress.Column;
                    maxColumn = cell.CellAddress.Column;
                    first = false;
                    continue;
                }

                if (cell.CellAddress.Row < minRow)
                {
                    minRow = cell.CellAddress.Row;
                }

                if (cell.CellAddress.Row > maxRow)
                {
                    maxRow = cell.CellAddress.Row;
                }

                if (cell.CellAddress.Column < minColumn)
                {
                    minColumn = cell.CellAddress.Column;
                }

                if (cell.CellAddress.Column > maxColumn)
                {
                    maxColumn = cell.CellAddress.Column;
                }
            }

            return new RangeInfo(minRow, minColumn, maxRow, maxColumn);
        }

        /// <summary>
        /// Returns the row and column keys whose final verdict is suppressed, as a deferred query
        /// over the dictionary filled here.
        /// </summary>
        private static IEnumerable<CellAddress> GetSuppressedAddresses(Sheet sheet, IEnumerable<ReportCell> reportCells, IGridValueProvider gridValueProvider)
        {
            // Maps a row key (row, 0) or a column key (0, column) to its verdict. An absent key
            // counts as not suppressed.
            var suppressedAddresses = new Dictionary<CellAddress, bool>();

            // Evaluate emptiness for all report cells
            foreach (var c in reportCells.Where(c => c.IntersectionType == ReportCellType.Criteria))
            {
                var value = gridValueProvider.GetValue(c.CellAddress);
                AddResult(suppressedAddresses, c, value);
            }

            // Pairs each part's own address with the addresses its suppression depends on, only
            // for parts that list at least one. This requires the sheet to have a
            // ReportSheetDefinition. The query is deferred and re-runs each time it is enumerated.
            var dependentLocations =
                sheet.GetDefinition<ReportSheetDefinition>().GetParts()
                    .Where(p => p.Suppressions?.SuppressionLocations?.Count > 0)
                    .Select(p => (dependentLocation: p.Location.GetCellAddress(), dependedLocations: p.Suppressions.SuppressionLocations.Select(LocationHelper.GetCellAddress)));

            if (dependentLocations.Any())
            {
                // For chained suppression locations, specifically handle the scenario when all dependedLocations are suppressed
                // but the dependentLocation isn't evaluated as suppressed yet. This can be caused by the evaluation order of cells.
                // In these cases, remove evaluations of addresses that don't need to be suppressed
                EvaluateDependentLocations(suppressedAddresses, dependentLocations);
            }
            return suppressedAddresses.Where(v => v.Value).Select(v => v.Key);
        }

        /// <summary>
        /// A row or column ends up suppressed only if every evaluated cell in it qualifies. A
        /// qualifying cell writes true only when the key is absent, while a non-qualifying cell
        /// always writes false. For example, with blank-row suppression on, row 5 holding null then
        /// 3.0 goes true then false, and holding 3.0 then null stays false.
        /// </summary>
        private static void AddResult(Dictionary<CellAddress, bool> suppressedAddresses, ReportCell cell, object value)
        {
            var cellAddressByRow = new CellAddress(cell.CellAddress.Row, 0);
            var cellAddressByColumn = new CellAddress(0, cell.CellAddress.Column);

            // Null and whitespace-only strings count as empty, since && binds tighter than ||.
            var isEmpty = value == null || (value is string strValue) && string.IsNullOrWhiteSpace(strValue);
            var isZero = false;
            // Only a double equal to 0 counts as zero, so other numeric types such as int never
            // do.
            if (!isEmpty && value is double doubleValue)
            {
                isZero = (doubleValue == 0);
            }

            // Emptiness is checked first, so an empty cell is never tested against the zero
            // setting.
            if (isEmpty && ShouldSuppress(cell.RowSuppressions?.SuppressNull, suppressBlankRows))
            {
                if (!suppressedAddresses.ContainsKey(cellAddressByRow))
                {
                    suppressedAddresses[cellAddressByRow] = true;
                }
            }
            else if (isZero && ShouldSuppress(cell.RowSuppressions?.SuppressZero, suppressZeroRows))
            {
                if (!suppressedAddresses.ContainsKey(cellAddressByRow))
                {
                    suppressedAddresses[cellAddressByRow] = true;
                }
            }
            else
            {
                suppressedAddresses[cellAddressByRow] = false;
            }

            if (isEmpty && ShouldSuppress(cell.ColumnSuppressions?.SuppressNull, suppressBlankColumns))
            {
                if (!suppressedAddresses.ContainsKey(cellAddressByColumn))
                {
                    suppressedAddresses[cellAddressByColumn] = true;
                }
            }
            else if (isZero && ShouldSuppress(cell.ColumnSuppressions?.SuppressZero, suppressZeroColumns))
            {
                if (!suppressedAddresses.ContainsKey(cellAddressByColumn))
                {
                    suppressedAddresses[cellAddressByColumn] = true;
                }
            }
            else
            {
                suppressedAddresses[cellAddressByColumn] = false;
            }
        }

        /// <summary>
        /// For chained suppression locations, specifically handle the scenario when all dependedLocations are suppressed
        /// but the dependentLocation isn't evaluated as suppressed yet. This can be caused by the evaluation order of cells.
        /// In these cases, remove evaluations of addresses that don't need to be suppressed.
        /// </summary>
        private static void EvaluateDependentLocations(Dictionary<CellAddress, bool> suppressedAddresses, IEnumerable<(CellAddress dependentLocation, IEnumerable<CellAddress> dependedLocations)> dependentLocations)
        {
            // List all dependant locations whose depended locations were Evaluated as suppressed.
            var depLocAdd = dependentLocations
                .Where(dl => dl.dependedLocations.All(a => IsLocationSuppressed(suppressedAddresses, a)))
                .Select(dl => dl.dependentLocation);

            // Dependents already marked are left out of later rounds. Each round marks at least
            // one new dependent from a finite set, so the loop ends. For example, if C is
            // suppressed, B depends on C and A depends on B, round one marks B and round two marks
            // A.
            var ignoreDependentLocations = new HashSet<CellAddress>();

            while (depLocAdd.Any())
            {
                foreach (var dependentLocation in depLocAdd)
                {
                    // Overwrites any false written by AddResult, so a dependent is suppressed even
                    // when its own cells did not qualify.
                    suppressedAddresses[dependentLocation] = true;
                    ignoreDependentLocations.Add(dependentLocation);
                }

                depLocAdd = dependentLocations
                .Where(dl => !ignoreDependentLocations.Contains(dl.dependentLocation) && dl.dependedLocations.All(a => IsLocationSuppressed(suppressedAddresses, a)))
                .Select(dl => dl.dependentLocation);
            }
        }

        /// <summary>
        /// An absent key and a false value both read as not suppressed.
        /// </summary>
        private static bool IsLocationSuppressed(Dictionary<CellAddress, bool> suppressedAddresses, CellAddress cellAddress)
        {
            return suppressedAddresses.TryGetValue(cellAddress, out bool value) && value;
        }

        /// <summary>
        /// A cell setting wins when present: true suppresses, false never suppresses, and null
        /// falls back to the report-wide flag. For example, (null, true) gives true and (false,
        /// true) gives false.
        /// </summary>
        private static bool ShouldSuppress(bool? suppressionProperty, bool reportSuppression)
        {
            return (suppressionProperty == true) || (suppressionProperty != false && reportSuppression);
        }
    }
}
