/*
 * Turns a report sheet's definition into the cells that carry report content. GetReportCells
 * crosses every row part with every column part and lets a cell part at the same address override
 * that crossing. It then yields the cell parts that fall outside that grid. GetReportCellAddresses
 * maps requested locations to addresses: explicit cells first, then cell parts lying in requested
 * rows or columns, then each requested row crossed with the column parts and each requested column
 * crossed with the row parts. GetReportCellType decides label, criteria or none for every
 * candidate cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public class ReportCellProvider : IReportCellProvider
    {
        public IEnumerable<ReportCell> GetReportCells(Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }

            // The body is a local iterator, so the null check above throws when this method is
            // called, not when enumeration starts.
            return GetSheetReportCells();

            IEnumerable<ReportCell> GetSheetReportCells()
            {
                ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                if (sheetDefinition == null)
                {
                    yield break;
                }

                // Cell parts are keyed by full address, row parts by row and column parts by
                // column. ToDictionary throws if two parts share a key, for example two row parts
                // on the same row.
                var cellParts = sheetDefinition.GetParts(LocationInfo.CellLocationInfoIdentity).ToDictionary(p => LocationHelper.GetCellAddress(p.Location));
                var rowParts = sheetDefinition.GetParts(LocationInfo.RowLocationInfoIdentity).ToDictionary(p => LocationHelper.GetCellAddress(p.Location).Row);
                var columnParts = sheetDefinition.GetParts(LocationInfo.ColumnLocationInfoIdentity).ToDictionary(p => LocationHelper.GetCellAddress(p.Location).Column);

                // Row parts at rows 2 and 3 and column parts at columns 4 and 5 give candidates
                // (2,4), (2,5), (3,4) and (3,5).
                foreach (var rowPart in rowParts.Values)
                {
                    foreach (var columnPart in columnParts.Values)
                    {
                        var cellAddress = new CellAddress(LocationHelper.GetCellAddress(rowPart.Location).Row, LocationHelper.GetCellAddress(columnPart.Location).Column);

                        PartSuppressions cellSuppressions = null;
                        var isOverridden = false;
                        ReportPart cellPart;
                        // When nothing matches, TryGetValue leaves cellPart null, and
                        // GetReportCellType then falls back to the row and column parts.
                        if (cellParts.TryGetValue(cellAddress, out cellPart))
                        {
                            isOverridden = true;
                            // The matched cell part is removed so the loop further down only sees
                            // cell parts outside the row/column grid. The cell counts as
                            // overridden even if that part has no content.
                            cellParts.Remove(cellAddress);
                            cellSuppressions = cellPart?.Suppressions;
                        }

                        var cellType = GetReportCellType(cellPart, rowPart, columnPart);
                        if (cellType == ReportCellType.None)
                        {
                            continue;
                        }

                        yield return new ReportCell(cellAddress, cellType, isOverridden)
                        {
                            RowSuppressions = rowPart.Suppressions,
                            ColumnSuppressions = columnPart.Suppressions,
                            CellSuppressions = cellSuppressions
                        };
                    }
                }

                // A leftover cell part lacks a row part or a column part at its address. Without
                // content of its own it could only type as None, so it is skipped.
                foreach (var cellPart in cellParts.Values)
                {
                    if (cellPart.Content == null)
                    {
                        continue;
                    }

                    var cellAddress = LocationHelper.GetCellAddress(cellPart.Location);

                    // A missing row or column part leaves the local null, so the matching
                    // suppressions on the yielded cell are null too.
                    rowParts.TryGetValue(cellAddress.Row, out ReportPart rowPart);
                    columnParts.TryGetValue(cellAddress.Column, out ReportPart columnPart);
                    var cellType = GetReportCellType(cellPart, rowPart, columnPart);

                    if (cellType == ReportCellType.None)
                    {
                        continue;
                    }

                    yield return new ReportCell(cellAddress, cellType, true)
                    {
                        RowSuppressions = rowPart?.Suppressions,
                        ColumnSuppressions = columnPart?.Suppressions,
                        CellSuppressions = cellPart.Suppressions
                    };
                }
            }
        }

        public IEnumerable<CellAddress> GetReportCellAddresses(Sheet sheet, IEnumerable<Location> locations)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }

            // This method is an iterator, so these argument checks and the exception only run when
            // enumeration begins.
            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "locations");
            }

            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();

            if (sheetDefinition == null)
            {
                yield break;
            }

            var rows = new List<int>();
            var columns = new List<int>();
            var cells = new HashSet<CellAddress>();
            // Column 0 marks a whole row, row 0 marks a whole column, and anything else is a
            // single cell that is yielded at once. For example, (3,0) requests row 3. (0,0) counts
            // as row 0 because the column test comes first.
            foreach (var location in locations)
            {
                var cellAddress = location.GetCellAddress();
                if (cellAddress.Column == 0)
                {
                    rows.Add(cellAddress.Row);
                }
                else if (cellAddress.Row == 0)
                {
                    columns.Add(cellAddress.Column);
                }
                else
                {
                    cells.Add(cellAddress);
                    yield return cellAddress;
                }
            }

            // Cell parts lying in a requested row or column are returned once and recorded, so
            // the expansion below skips them.
            foreach (var p in GetIntersectingCellParts(sheetDefinition, rows, columns))
            {
                var cellAddress = p.Location.GetCellAddress();
                if (cells.Add(cellAddress))
                {
                    yield return cellAddress;
                }
            }

            if (rows.Count > 0 || columns.Count > 0)
            {
                // Each requested row is paired with the column of every column part. Row 3 with
                // column parts at columns 4 and 6 yields (3,4) and (3,6), unless those addresses
                // were already yielded as cells.
                foreach (var row in rows)
                {
                    foreach (var p in GetParts(sheetDefinition, LocationInfo.ColumnLocationInfoIdentity))
                    {
                        var cellAddress = new CellAddress(row, p.Location.GetCellAddress().Column);
                        if (!cells.Contains(cellAddress))
                        {
                            yield return cellAddress;
                        }
                    }
                }

                // This mirrors the row expansion: each requested column is paired with the row of
                // every row part.
                foreach (var column in columns)
                {
                    foreach (var p in GetParts(sheetDefinition, LocationInfo.RowLocationInfoIdentity))
                    {
                        var cellAddress = new CellAddress(p.Location.GetCellAddress().Row, column);
                        if (!cells.Contains(cellAddress))
                        {
                            yield return cellAddress;
                        }
                    }
                }
            }
        }

        private static IEnumerable<ReportPart> GetIntersectingCellParts(ReportSheetDefinition sheetDefinition, IEnumerable<int> rows, IEnumerable<int> columns)
        {
            // A null set means that axis adds no matches. A cell part is returned if either its
            // column or its row was requested.
            var columnsSet = !columns.IsNullOrEmpty() ? new HashSet<int>(columns) : null;
            var rowsSet = !rows.IsNullOrEmpty() ? new HashSet<int>(rows) : null;

            if (columnsSet == null && rowsSet == null)
            {
                yield break;
            }

            foreach (var p in GetParts(sheetDefinition, LocationInfo.CellLocationInfoIdentity))
            {
                var cellAddress = LocationHelper.GetCellAddress(p.Location);
                // The null-conditional calls yield bool?, so the comparison with true treats a
                // missing set as no match.
                if (columnsSet?.Contains(cellAddress.Column) == true || rowsSet?.Contains(cellAddress.Row) == true)
                {
                    yield return p;
                }
            }

            yield break;
        }

        /// <summary>
        /// Wrapping the call in an iterator defers sheetDefinition.GetParts until enumeration.
        /// Callers that loop over this per row or column run it again each time.
        /// </summary>
        private static IEnumerable<ReportPart> GetParts(ReportSheetDefinition sheetDefinition, LocationInfoIdentity locationInfoIdentity)
        {
            foreach (var p in sheetDefinition.GetParts(locationInfoIdentity))
            {
                yield return p;
            }
        }

        /// <summary>
        /// Cell content decides on its own: label or criteria. Otherwise both row and column need
        /// content. Label row with label column gives None, exactly one label gives Label, and
        /// neither gives Criteria. Any missing content yields None.
        /// </summary>
        private static ReportCellType GetReportCellType(ReportPart cellPart, ReportPart rowPart, ReportPart columnPart)
        {
            if (cellPart?.Content != null)
            {
                return cellPart.IsLabel ? ReportCellType.Label : ReportCellType.Criteria;
            }
            else if (rowPart?.Content != null && columnPart?.Content != null)
            {
                var isRowLabel = rowPart.IsLabel;
                var isColumnLabel = columnPart.IsLabel;

                if (isRowLabel)
                {
                    return isColumnLabel ? ReportCellType.None : ReportCellType.Label;
                }
                else
                {
                    return isColumnLabel ? ReportCellType.Label : ReportCellType.Criteria;
                }
            }

            return ReportCellType.None;
        }
    }
}
