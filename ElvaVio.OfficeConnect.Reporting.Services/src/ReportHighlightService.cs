/*
 * Colours the criteria and label cells of a report sheet and later restores the formatting they
 * had before. Apply refreshes the sheet's locations and collects report cells through
 * ReportCellProvider into criteria and label sets. It reads the current formatting of those places
 * via highlight-category locations, then paints both sets and returns the previous formats as a
 * lookup keyed by RangeFormat. Clear takes that lookup back, resolves each stored location to its
 * current address, and repaints each group with its original format. Both accept optional cell,
 * row and column filters; when all are null the whole sheet is processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class ReportHighlightService : IReportHighlightService
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly ILocationManager locationManager;
        private readonly IUpdateLocationsService updateLocationsService;
        /// <summary>
        /// Used to build the highlight-category location infos looked up in GetExistingColors.
        /// </summary>
        private readonly string bookName;
        /// <summary>
        /// Both colours are converted once, from their integer form, in the constructor.
        /// </summary>
        private readonly RangeFormat criteriaColor;
        private readonly RangeFormat labelColor;

        public ReportHighlightService(
            ISpreadsheetApplicationClient applicationClient,
            ILocationManager locationManager,
            IUpdateLocationsService updateLocationsService,
            string bookName,
            int criteriaColor,
            int labelColor)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.updateLocationsService = updateLocationsService ?? throw new ArgumentNullException(nameof(updateLocationsService));
            this.bookName = bookName ?? throw new ArgumentNullException(nameof(bookName));
            this.criteriaColor = RangeFormat.ColorFromInt(criteriaColor);
            this.labelColor = RangeFormat.ColorFromInt(labelColor);
        }

        /// <summary>
        /// Highlights criteria/labels on the sheet.
        /// </summary>
        /// <param name="gridPresenter">Interacts with the workbook.</param>
        /// <param name="sheet">Criteria/labels are highlightened on this sheet.</param>
        /// <returns><see cref="ILookup"/> that references the highlightened location for
        /// a specific <see cref="RangeFormat"/></returns>
        public ILookup<RangeFormat, FormatLocation> Apply(
            IGridPresenter gridPresenter,
            Sheet sheet)
        {
            // Passing null for all three filters includes every report cell on the sheet.
            return Apply(gridPresenter, sheet, null, null, null);
        }

        /// <summary>
        /// Highlights criteria/labels on the sheet.
        /// </summary>
        /// <param name="gridPresenter">Interacts with the workbook.</param>
        /// <param name="sheet">Criteria/labels are highlightened on this sheet.</param>
        /// <param name="cells">Cells to be highlighted.</param>
        /// <param name="rows">Rows to be highlighted.</param>
        /// <param name="columns">Columns to be highlighted.</param>
        /// <returns><see cref="ILookup"/> that references the highlightened location for
        /// a specified <see cref="RangeFormat"/></returns>
        public ILookup<RangeFormat, FormatLocation> Apply(
            IGridPresenter gridPresenter,
            Sheet sheet,
            IEnumerable<CellAddress> cells,
            IEnumerable<int> rows,
            IEnumerable<int> columns)
        {
            if (gridPresenter == null)
            {
                throw new ArgumentNullException(nameof(gridPresenter));
            }

            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            // A sheet without a report definition has nothing to highlight; returning here, before
            // EventStarted, keeps start and completion events paired.
            if (sheet.GetDefinition<ReportSheetDefinition>() == null)
            {
                return EmptyLookup();
            }

            const string traceAction = "Applying";
            TimingEventSource.Log.EventStarted(EventType.HighlightReportReferences, traceAction);

            // A null set means no filter on that dimension, while a non-null empty set matches
            // nothing in IsValidAddress.
            HashSet<int> rowInclusions = null;
            HashSet<int> columnInclusions = null;
            HashSet<CellAddress> cellInclusions = null;

            if (cells != null)
            {
                cellInclusions = new HashSet<CellAddress>(cells);
            }

            if (rows != null)
            {
                rowInclusions = new HashSet<int>(rows);
            }

            if (columns != null)
            {
                columnInclusions = new HashSet<int>(columns);
            }

            // The finally block logs EventCompleted whether the method returns early, finishes, or
            // throws.
            try
            {
                // Runs before the intersections and existing colours are read, so both work from
                // the state Update leaves.
                updateLocationsService.Update(bookName, sheet, false);

                var result = GetHighlightableIntersections(sheet, cellInclusions, rowInclusions, columnInclusions);
                if (!result.HasResults)
                {
                    // No need to waste time if there are no intersections to look up
                    return EmptyLookup();
                }

                // filtered list of ranges representing existing highlights with a location matching one of our criteria or label matches
                var currentHighlights = GetExistingColors(result, gridPresenter, new SheetInfo(sheet.Id)).ToList();

                // apply new highlighting
                applicationClient.ExecuteWithoutScreenUpdates(() =>
                {
                    // currentHighlights was materialised with ToList above, so the old formats
                    // were read before these SetColor calls overwrite them; left lazy, the
                    // iterator would read the new colours instead.
                    gridPresenter.SetColor(result.CriteriaAddresses, criteriaColor);
                    gridPresenter.SetColor(result.LabelAddresses, labelColor);
                });

                // Each tuple's format becomes the key, so the lookup groups every location that
                // had that format; Clear later repaints each group with its key.
                return currentHighlights.ToLookup(c => c.Item1, c => c.Item2);
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.HighlightReportReferences, traceAction);
            }
        }

        /// <summary>
        /// Gives callers a non-null, empty lookup they can still pass to Clear, which then repaints
        /// nothing.
        /// </summary>
        private static ILookup<RangeFormat, FormatLocation> EmptyLookup()
        {
            return Enumerable.Empty<FormatLocation>().ToLookup(x => (RangeFormat)null);
        }

        /// <summary>
        /// Lazily yields, for each place about to be highlighted, its current format paired with
        /// the location that tracks it, so it must be enumerated before any repainting.
        /// </summary>
        private IEnumerable<(RangeFormat, FormatLocation)> GetExistingColors(
            IntersectionResult intersectionResult,
            IGridPresenter gridPresenter,
            SheetInfo sheetInfo)
        {
            // Keyed by row number and by column number respectively, and filled from the row and
            // column marker addresses made in SetCells.
            var rowLabels = new Dictionary<int, Location>();
            var columnLabels = new Dictionary<int, Location>();

            // Union removes duplicate addresses, so a marker shared by several cells is looked up
            // once.
            var addresses = intersectionResult.CriteriaLocations.Union(intersectionResult.LabelLocations);

            // Retrieve all the highlighted ranges from the report
            var referenceLocations = locationManager.GetLocations(addresses.Select(a =>
                    LocationHelper.GetLocationInfo(bookName, sheetInfo, a, LocationInfo.HighlightCategory)), true);

            foreach (var reference in referenceLocations)
            {
                // Retrieve the address of the cell that the highlighted range intersects within.
                var address = LocationHelper.GetCellAddress(reference.LocationInfo);
                // A location whose address comes back empty yields nothing.
                if (!address.IsEmpty)
                {
                    // Check if the intersected cell is a label, and populate our row/column label dictionary appropriately.
                    if (address.Row == 0)
                    {
                        // Row 0 marks a column label entry; a later entry for the same column
                        // replaces an earlier one.
                        columnLabels[address.Column] = reference;
                        continue;
                    }
                    if (address.Column == 0)
                    {
                        // Column 0 marks a row label entry, handled the same way as column labels.
                        rowLabels[address.Row] = reference;
                        continue;
                    }

                    // A cell with its own report definition yields its current format paired with
                    // its single location.
                    yield return (gridPresenter.GetFormatting(address), new FormatLocation(reference));
                }
            }

            // Since criteria do not intersect with physical cells in the grid we instead need to highlight both row
            // and column labels that are identified above.
            foreach (var rowLabel in rowLabels)
            {
                // Takes the cross product of labels: row labels on rows 3 and 5 with column labels
                // on columns 2 and 4 give cells (3,2), (3,4), (5,2) and (5,4), each keeping both
                // label locations so Clear can rebuild the address.
                foreach (var columnLabel in columnLabels)
                {
                    yield return (gridPresenter.GetFormatting(new CellAddress(rowLabel.Key, columnLabel.Key)), new FormatLocation(rowLabel.Value, columnLabel.Value));
                }
            }
        }

        /// <summary>
        /// Holds the output of GetHighlightableIntersections. The two Locations sets are addresses
        /// to look up existing formats for and may hold row markers (column 0) or column markers
        /// (row 0). The two Addresses sets are the real cells to paint.
        /// </summary>
        private class IntersectionResult
        {
            /// <summary>
            /// Only the lookup sets are checked; every kept report cell adds entries to both a
            /// lookup set and a paint set, so the two kinds are empty together.
            /// </summary>
            public bool HasResults => CriteriaLocations.Any() || LabelLocations.Any();
            public IEnumerable<CellAddress> CriteriaLocations { get; }
            public IEnumerable<CellAddress> LabelLocations { get; }
            public IEnumerable<CellAddress> CriteriaAddresses { get; }
            public IEnumerable<CellAddress> LabelAddresses { get; }
            public IntersectionResult(
                IEnumerable<CellAddress> criteriaLocations,
                IEnumerable<CellAddress> labelLocations,
                IEnumerable<CellAddress> criteriaAddresses,
                IEnumerable<CellAddress> labelAddresses)
            {
                CriteriaLocations = criteriaLocations;
                LabelLocations = labelLocations;
                CriteriaAddresses = criteriaAddresses;
                LabelAddresses = labelAddresses;
            }
        }

        /// <summary>
        /// Clears any colors that the grid presenter applied to locations.
        /// </summary>
        /// <returns>The location that are highlighted in the report.</returns>
        public IEnumerable<Location> Clear(IGridPresenter gridPresenter, ILookup<RangeFormat, FormatLocation> previousFormatting)
        {
            // Passing null for all three filters clears every stored entry.
            return Clear(gridPresenter, previousFormatting, null, null, null);
        }

        /// <summary>
        /// Clears any colors that the grid presenter applied to specific cells, rows, and/or columns.
        /// </summary>
        /// <returns>The location that are highlighted in the report.</returns>
        public IEnumerable<Location> Clear(
            IGridPresenter gridPresenter,
            ILookup<RangeFormat, FormatLocation> previousFormatting,
            IEnumerable<CellAddress> cells,
            IEnumerable<int> rows,
            IEnumerable<int> columns)
        {
            if (gridPresenter == null)
            {
                throw new ArgumentNullException(nameof(gridPresenter));
            }

            if (previousFormatting == null)
            {
                throw new ArgumentNullException(nameof(previousFormatting));
            }

            const string traceAction = "Clearing";
            TimingEventSource.Log.EventStarted(EventType.HighlightReportReferences, traceAction);

            HashSet<int> rowInclusions = null;
            HashSet<int> columnInclusions = null;
            HashSet<CellAddress> cellInclusions = null;

            if (cells != null)
            {
                cellInclusions = new HashSet<CellAddress>(cells);
            }

            if (rows != null)
            {
                rowInclusions = new HashSet<int>(rows);
            }

            if (columns != null)
            {
                columnInclusions = new HashSet<int>(columns);
            }

            try
            {
                // A HashSet, so a label location shared by several cells is returned once.
                var existingLocations = new HashSet<Location>();
                // Reused for each format group and emptied after that group's SetColor call.
                var existingAddresses = new List<CellAddress>();
                // One cache is shared by every GetLocation call in this pass.
                var cache = locationManager.CreateCache();

                foreach (var previousFormat in previousFormatting)
                {
                    foreach (var formatLocation in previousFormat)
                    {
                        // if criteria location is filled
                        if (formatLocation.CellLocation != null)
                        {
                            // The address comes from the location as resolved now, not from any
                            // address captured during Apply.
                            var loc = locationManager.GetLocation(formatLocation.CellLocation.LocationInfo, cache);
                            var address = LocationHelper.GetCellAddress(loc);

                            // Cell entries are filtered with the same cell, row and column rules
                            // that Apply used to select them.
                            if (IsValidAddress(address, cellInclusions, rowInclusions, columnInclusions))
                            {
                                existingAddresses.Add(address);
                                existingLocations.Add(loc);
                            }
                        }
                        // otherwise, the label locations should be filled
                        else if (formatLocation.RowLocation != null &&
                                 formatLocation.ColumnLocation != null)
                        {
                            var rowLoc = locationManager.GetLocation(formatLocation.RowLocation.LocationInfo, cache);
                            var columnLoc = locationManager.GetLocation(formatLocation.ColumnLocation.LocationInfo, cache);

                            var rowAddress = LocationHelper.GetCellAddress(rowLoc);
                            var columnAddress = LocationHelper.GetCellAddress(columnLoc);
                            // The cell is rebuilt from the row of the row label and the column of
                            // the column label; for example, a row label at (7,0) and a column
                            // label at (0,3) give cell (7,3).
                            var address = new CellAddress(rowAddress.Row, columnAddress.Column);

                            if (IsValidAddress(address, cellInclusions, rowInclusions, columnInclusions))
                            {
                                existingAddresses.Add(address);

                                // A full clear returns both labels. A filtered clear returns only
                                // a label whose row or column is in the filter, so a cell-only
                                // filter repaints the cell but returns neither label.
                                if (IsClearingAll(cellInclusions, rowInclusions, columnInclusions))
                                {
                                    existingLocations.Add(rowLoc);
                                    existingLocations.Add(columnLoc);
                                }
                                else
                                {
                                    if (rowInclusions?.Contains(address.Row) == true)
                                    {
                                        existingLocations.Add(rowLoc);
                                    }
                                    if (columnInclusions?.Contains(address.Column) == true)
                                    {
                                        existingLocations.Add(columnLoc);
                                    }
                                }
                            }
                        }
                    }

                    // clear highlights from the grid
                    applicationClient.ExecuteWithoutScreenUpdates(() =>
                    {
                        // Each group is repainted with its lookup key, the format it had before
                        // Apply.
                        gridPresenter.SetColor(existingAddresses, previousFormat.Key);
                    });

                    // Emptying the list keeps one format's addresses from being repainted with the
                    // next group's key.
                    existingAddresses.Clear();
                }

                return existingLocations;
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.HighlightReportReferences, traceAction);
            }
        }

        /// <summary>
        /// Filter rule shared by Apply's cell selection and by Clear. Empty addresses and row or
        /// column markers never pass, and with no filter everything else passes. When rows and/or
        /// columns are given, a cell passes if either matches, and the cell set is ignored. For
        /// example, with rows {4} and columns {2}, cells (4,9) and (1,2) pass but (1,9) does not.
        /// </summary>
        private static bool IsValidAddress(CellAddress address, HashSet<CellAddress> cells, HashSet<int> rows, HashSet<int> columns)
        {
            if (address.IsEmpty || address.IsRow || address.IsColumn)
            {
                return false;
            }
            if (IsClearingAll(cells, rows, columns))
            {
                return true;
            }
            if (rows != null && columns != null)
            {
                return rows.Contains(address.Row) || columns.Contains(address.Column);
            }
            if (rows != null)
            {
                return rows.Contains(address.Row);
            }
            if (columns != null)
            {
                return columns.Contains(address.Column);
            }
            return cells.Contains(address);
        }

        /// <summary>
        /// True only when no filter of any kind was given.
        /// </summary>
        private static bool IsClearingAll(IEnumerable<CellAddress> cells, HashSet<int> rows, HashSet<int> columns)
        {
            return cells == null && rows == null && columns == null;
        }

        /// <summary>
        /// Walks every report cell that passes the filter and sorts it into the label or the
        /// criteria sets; cells of any other intersection type are skipped.
        /// </summary>
        private static IntersectionResult GetHighlightableIntersections(Sheet sheet, HashSet<CellAddress> cellInclusions, HashSet<int> rowInclusions, HashSet<int> columnInclusions)
        {
            var cellProvider = new ReportCellProvider();
            var criteriaLocations = new HashSet<CellAddress>();
            var criteriaColors = new HashSet<CellAddress>();
            var labelLocations = new HashSet<CellAddress>();
            var labelColors = new HashSet<CellAddress>();

            // A cell with its own report definition is looked up at its own address. Otherwise the
            // lookups target its row marker and its column marker, so a cell at (6,3) adds (6,0)
            // and (0,3), which GetExistingColors reads back as row and column labels.
            void SetCells(ReportCell cell, HashSet<CellAddress> addresses)
            {
                if (cell.HasReportDefinition)
                {
                    addresses.Add(cell.CellAddress);
                }
                else
                {
                    addresses.Add(new CellAddress(cell.CellAddress.Row, 0));
                    addresses.Add(new CellAddress(0, cell.CellAddress.Column));
                }
            }

            foreach (var reportCell in cellProvider.GetReportCells(sheet))
            {
                if (!IsValidAddress(reportCell.CellAddress, cellInclusions, rowInclusions, columnInclusions))
                {
                    continue;
                }

                if (reportCell.IntersectionType == ReportCellType.Label)
                {
                    SetCells(reportCell, labelLocations);
                    // The paint set always gets the real cell address, whatever SetCells added to
                    // the lookup set.
                    labelColors.Add(reportCell.CellAddress);
                    // Skipping ahead keeps a label cell out of the criteria branch.
                    continue;
                }

                if (reportCell.IntersectionType == ReportCellType.Criteria)
                {
                    SetCells(reportCell, criteriaLocations);
                    criteriaColors.Add(reportCell.CellAddress);
                }
            }

            return new IntersectionResult(criteriaLocations, labelLocations, criteriaColors, labelColors);
        }
    }
}
