/*
 * Turns the current Excel selection on a worksheet into LocationInfo values. GetSelectedLocations
 * checks that the selection is a Range and hands its areas to GetLocationInfo, which yields
 * locations lazily. For each area it compares the area's size with the sheet's full row and column
 * counts. An area spanning every column gives one row-only location per row, an area spanning
 * every row gives one column-only location per column, and any other area gives one location per
 * cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Provides concrete LocationInfo for the Excel application.
    /// </summary>
    internal static class ExcelLocationHelper
    {
        /// <summary>
        /// This method has no yield, so the null check and the selection test run as soon as it is
        /// called, while the locations themselves are produced only when the result is enumerated.
        /// </summary>
        public static IEnumerable<LocationInfo> GetSelectedLocations(this Excel.Worksheet worksheet, int maximumCount)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            // Any selected object that is not a Range returns an empty sequence.
            if (worksheet.Application.Selection is Excel.Range range)
            {
                Excel.Workbook book = worksheet.Parent;
                // The worksheet's Parent is its workbook, and its FullName identifies the book in
                // every location.
                return GetLocationInfo(worksheet, range.Areas, book.FullName, maximumCount);
            }

            return Enumerable.Empty<LocationInfo>();
        }

        /// <summary>
        /// This is an iterator, so every COM call below runs during enumeration, against the
        /// sheet's state at that time.
        /// </summary>
        private static IEnumerable<LocationInfo> GetLocationInfo(Excel.Worksheet worksheet, Excel.Areas areas, string bookName, int maximumCount)
        {
            // These are the worksheet's total column and row counts, not a used range, so equality
            // below means the area spans the whole sheet in that direction.
            var usedColCount = worksheet.Columns.Count;
            var usedRowCount = worksheet.Rows.Count;
            // The sheet id, index and name are read once and shared by every location this call
            // yields.
            var sheetId = new WorksheetClient(worksheet).GetSheetId();
            var sheetIndex = worksheet.Index;
            var sheetName = worksheet.Name;

            // Excel collections are 1-based, hence the loops from 1 to Count inclusive.
            for (int i = 1; i <= areas.Count; i++)
            {
                Excel.Range area = areas[i];

                Excel.Range rows = area.Rows;
                Excel.Range columns = area.Columns;
                int colCount = columns.Count;
                int rowCount = rows.Count;

                // Skip when column and row count is equal to used column and row count.
                if (colCount == usedColCount && rowCount == usedRowCount)
                {
                    // This ends the whole sequence, so areas after a full-sheet area are not
                    // visited.
                    yield break;
                }

                if (colCount == usedColCount)
                {
                    // Whole columns selected
                    for (int row = 1; row <= rowCount; row++)
                    {
                        // The area spans every column, so each row is reported with column 0
                        // standing for the entire row.
                        yield return LocationHelper.GetLocationInfo(
                            bookName,
                            new SheetInfo(sheetId, sheetIndex, sheetName),
                            new CellAddress(rows[row].Row, 0));
                    }
                }
                else if (rowCount == usedRowCount)
                {
                    // Whole rows selected
                    for (int col = 1; col <= colCount; col++)
                    {
                        // The area spans every row, so each column is reported with row 0 standing
                        // for the entire row range.
                        yield return LocationHelper.GetLocationInfo(
                            bookName,
                            new SheetInfo(sheetId, sheetIndex, sheetName),
                            new CellAddress(0, columns[col].Column));
                    }
                }
                else
                {
                    // Cell-based selection.
                    int count = 0;
                    Excel.Range cells = area.Cells;
                    for (int row = 1; row <= rowCount; row++)
                    {
                        for (int col = 1; col <= colCount; col++)
                        {
                            // The count restarts for each area and limits only cell-based areas.
                            count++;
                            var cell = (Excel.Range)cells[row, col];
                            yield return LocationHelper.GetLocationInfo(
                                bookName,
                                new SheetInfo(sheetId, sheetIndex, sheetName),
                                new CellAddress(cell.Row, cell.Column));

                            // The check runs after the yield, so with maximumCount 3 the fourth
                            // cell is yielded (count 4 > 3) before iteration stops, and that ends
                            // all remaining areas too.
                            if (count > maximumCount)
                            {
                                yield break;
                            }
                        }
                    }
                }
            }
        }
    }
}
