using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using ElvaVio.OfficeConnect.Common;
using System.Globalization;
using ElvaVio.Common;
using ElvaVio.Common.Office.Excel;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public class ExcelGridPresenter : IGridPresenter
    {
        /// <summary>
        /// Maximum width used when auto-fitting a column
        /// </summary>
        private const int MaxColumnWidth = 50;

        private readonly Worksheet sheet;
        private readonly IFilterClient filterClient;
        private readonly RangeHelper rangeHelper;
        private readonly IAutoFitColumn autofitColumnHelper;

        public ExcelGridPresenter(Worksheet worksheet)
        {
            sheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));

            filterClient = new ExcelFilterClient(worksheet);
            rangeHelper = new RangeHelper(worksheet);
            autofitColumnHelper = new AutoFitColumnHelper(worksheet, MaxColumnWidth);
        }

        /// <summary>
        /// The given helper replaces the default one made by the chained constructor.
        /// </summary>
        public ExcelGridPresenter(Worksheet worksheet, IAutoFitColumn autofitColumnHelper)
            : this(worksheet)
        {
            // Every other member set up by the chained constructor stays in place.
            this.autofitColumnHelper = autofitColumnHelper ?? throw new ArgumentNullException(nameof(autofitColumnHelper));
        }

        /// <summary>
        /// Update a range of cells to take on a value
        /// </summary>
        /// <param name="newCellValues">A range of cell values to set in the worksheet</param>
        public void Update(CellValueItemCollection newCellValues)
        {
            Update(newCellValues, true);
        }

        public void Update(CellValueItemCollection newCellValues, bool overwrite)
        {
            Update(newCellValues, overwrite, false);
        }

        public void Update(CellValueItemCollection newCellValues, bool overwrite, bool autoFitColumns)
        {
            // A null or empty collection is rejected, so UpdateRange always gets a range to write.
            if (newCellValues.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(newCellValues));
            }

            var rangeToUpdate = newCellValues.RangeInfo;

            UpdateRange(rangeToUpdate, newCellValues, overwrite, autoFitColumns);
        }

        /// <summary>
        /// Update multiple ranges in the worksheet
        /// </summary>
        /// <param name="aggregator"></param>
        /// <param name="overwrite"></param>
        /// <param name="autoFitColumns"></param>
        public void Update(ICellValueItemAggregator aggregator, bool overwrite, bool autoFitColumns)
        {
            if (aggregator is null)
            {
                throw new ArgumentNullException(nameof(aggregator));
            }

            // The aggregator collections are written one after another; empty ones are skipped
            // without touching the sheet.
            var rangeToUpdate = default(RangeInfo);
            var hasValueItems = false;
            var allColumnsToAutofit = new HashSet<int>();
            foreach (var collection in aggregator.GetCellValueItems())
            {
                if (!collection.IsNullOrEmpty())
                {
                    hasValueItems = true;
                    rangeToUpdate = collection.RangeInfo;
                    // Auto-fit is postponed per chunk and the columns are collected, so each
                    // column is fitted once after all chunks are written.
                    var columnsToAutofit = UpdateRange(rangeToUpdate, collection, overwrite, false);
                    if (!columnsToAutofit.IsNullOrEmpty())
                    {
                        allColumnsToAutofit.UnionWith(columnsToAutofit);
                    }
                }
            }
            // Update the width of the columns updated in all the chunks that changed formula values.
            if (hasValueItems && autoFitColumns && !allColumnsToAutofit.IsNullOrEmpty())
            {
                autofitColumnHelper.AutoFitColumns(allColumnsToAutofit);
            }
        }

        /// <summary>
        /// Bold all the cells in the rage
        /// </summary>
        /// <param name="cellAddresses">The cells to bold in the worksheet</param>
        public void BoldCells(IEnumerable<CellAddress> cellAddresses)
        {
            if (cellAddresses.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(cellAddresses));
            }

            foreach (Range cell in rangeHelper.GetCellRanges(cellAddresses))
            {
                cell.Font.Bold = true;
            }
        }

        public void SetColor(
            IEnumerable<CellAddress> addresses,
            RangeFormat format
        )
        {
            if (addresses == null)
            {
                throw new ArgumentNullException(nameof(addresses));
            }
            if (format == null)
            {
                throw new ArgumentNullException(nameof(format));
            }
            // An empty list is a no-op here, while BoldCells throws on an empty list.
            if (!addresses.Any())
            {
                return;
            }

            foreach (Range cell in rangeHelper.GetCellRanges(addresses))
            {
                // This color value together with an automatic or none ColorIndex is treated as a
                // color index, not as an RGB value, so it skips the Color branch below.
                if (format.Color == 376926741)
                {
                    if (format.ColorIndex == (int)XlColorIndex.xlColorIndexAutomatic ||
                        format.ColorIndex == (int)XlColorIndex.xlColorIndexNone)
                    {
                        cell.Interior.ColorIndex = (XlColorIndex)format.ColorIndex;
                        continue;
                    }
                }
                // Color wins over ColorIndex; when both are zero the cell is left unchanged.
                if (format.Color != 0)
                {
                    // The color is handed over as hex text; GetFormatting reads it back by parsing
                    // hex, so both directions must use the same base.
                    cell.Interior.Color = 
                        string.Format(CultureInfo.InvariantCulture, "{0:x}", format.Color);
                }
                else if (format.ColorIndex != 0)
                {
                    cell.Interior.ColorIndex = (XlColorIndex)format.ColorIndex;
                }
            }
        }

        /// <summary>
        /// Gets formatting information about a cell of an Excel spreadsheet
        /// </summary>
        /// <param name="cellAddress">The address of the cell to get formatting information about</param>
        /// <returns>An object with information about the formatting of the cell</returns>
        public RangeFormat GetFormatting(CellAddress cellAddress)
        {
            // An empty address is rejected before the address helper builds a range.
            if (cellAddress == CellAddress.Empty)
            {
                throw new ArgumentException("The cell address cannot be empty.");
            }
            Range cell = sheet.Range[ExcelAddressHelper.GetAddress(cellAddress), Type.Missing];
            return new RangeFormat(
                int.Parse(cell.Interior.Color.ToString(), NumberStyles.HexNumber, null),
                (int)(XlColorIndex)cell.Interior.ColorIndex
            );
        }

        internal Range GetRange(RangeInfo rangeInfo)
        {
            return sheet.GetRange(rangeInfo.StartRow, rangeInfo.StartColumn, rangeInfo.EndRow, rangeInfo.EndColumn);
        }

        private IEnumerable<int> UpdateRange(RangeInfo rangeToUpdate, CellValueItemCollection newCellValues, bool overwrite, bool autofitColumns)
        {
            // Excel will not update the value of an individual cell, so if the requested range only includes a single cell, we'll include the next column
            rangeToUpdate = HandleOneCellUpdate(rangeToUpdate);

            Range range = this.GetRange(rangeToUpdate);
            // Range.Formula returns the formula text for formula cells and the constant for the
            // rest, so writing this array back through Value2 keeps existing formulas; the reads
            // of HasArray further down rely on that.
            object[,] values = (object[,])range.Formula;

            if (values == null)
            {
                // A null formula array means there is nothing to write, and the caller gets null,
                // not an empty set.
                return null;
            }

            var formulaCells = new HashSet<CellAddress>(RangeHelper.GetFormulaCells(range));
            var hasFormulaCells = false;
            if (formulaCells.Any())
            {
                // Excel 2019 uses Microsoft.Office.Interop.Excel.Range.Formula = System.DBNull for the formula cells within an array,
                // and System.Array for the cells that contain an array formula.
                // Excel 2016 and earlier use Microsoft.Office.Interop.Excel.Range.Formula = System.String for both types of the cells.
                var hasArray = range.HasArray;
                // With formula cells present, HasArray is DBNull when the range holds only part of
                // an array and true when it lies entirely within one; only then is each formula
                // cell checked one by one.
                hasFormulaCells = hasArray is System.DBNull || hasArray == true;
            }
            var arrayFormulaCells = new List<CellAddress>();
            if (hasFormulaCells)
            {
                foreach (var fromulaCell in formulaCells)
                {
                    // The cell is indexed relative to the updated range, not the sheet, so it is
                    // converted to 1-based array coordinates first.
                    CellAddress formulaRangeCell = GetArrayLocation(fromulaCell, rangeToUpdate.StartRow, rangeToUpdate.StartColumn);
                    Range cellRange = range[formulaRangeCell.Row, formulaRangeCell.Column];
                    if (cellRange.HasArray.Equals(true))
                    {
                        arrayFormulaCells.Add(fromulaCell);
                    }
                }
            }
            // Only cells whose value was actually written count toward auto-fit; skipped formula
            // or non-empty cells do not widen a column.
            var columnsToAutofit = new HashSet<int>();
            var updatedAddresses = new List<CellAddress>();
            // Iterate the collection once and set cell values in temporary array.
            foreach (var item in newCellValues)
            {
                var isFormulaCell = formulaCells.Contains(item.CellAddress);
                // If the source cell has a formula, we need to skip it
                var isUpdated = !isFormulaCell && SetCellResultValue(item, values, overwrite, rangeToUpdate.StartRow, rangeToUpdate.StartColumn);
                if (isUpdated)
                {
                    updatedAddresses.Add(item.CellAddress);
                    columnsToAutofit.Add(item.CellAddress.Column);
                }
            }
            // Value2 is written with filters lifted, and the whole array is written, so cells
            // outside the new values get their own content back.
            filterClient.ExecuteWithoutFilters(() =>
            {
                // Set the result cells values to Excel.
                range.Value2 = values;
            });
            // Update array formula cells already exists in the results
            // Microsoft.Office.Interop.Excel.Range.Value2 can not update the array formula.
            foreach (var arrayFormulaCell in arrayFormulaCells)
            {
                CellAddress formulaRangeCell = GetArrayLocation(arrayFormulaCell, rangeToUpdate.StartRow, rangeToUpdate.StartColumn);
                Range cellRange = range[formulaRangeCell.Row, formulaRangeCell.Column];
                // Writing Value2 turns an array formula into a plain formula in its own cell only,
                // so the text is assigned back through FormulaArray to rebuild the array.
                cellRange.FormulaArray = cellRange.Formula;
            }
            if (updatedAddresses.Count > 0 && autofitColumns)
            {
                // Single-collection updates fit the written cells right away; the aggregator path
                // passes false and fits the collected columns itself.
                autofitColumnHelper.AutoFitColumnWidths(updatedAddresses);
            }
            return columnsToAutofit;
        }

        /// <summary>
        /// Stores the new cell value in the right location in the in-memory results array.
        /// </summary>
        /// <param name="item">The CellValueItem that will be stored in the array</param>
        /// <param name="resultsRangeValues">The range of values to set and to get the existing values from</param>
        /// <param name="overwrite">Whether or not to overwrite the existing content if it's not empty.</param>
        /// <param name="startRow">The starting row for the range this array represents</param>
        /// <param name="startCol">The starting column for the range this array represents</param>
        /// <returns>Does the item's location have a result during this update</returns>
        private static bool SetCellResultValue(CellValueItem item, object[,] resultsRangeValues, bool overwrite, int startRow, int startCol)
        {
            CellAddress itemLocation = GetArrayLocation(item.CellAddress, startRow, startCol);
            var valueInExcel = resultsRangeValues.GetValue(itemLocation.Row, itemLocation.Column);
            // A cell counts as empty when its value is null or its text is empty; a non-empty cell
            // is kept unless overwrite is set.
            if (!string.IsNullOrEmpty(valueInExcel?.ToString()) && !overwrite)
            {
                return false;
            }
            // The indexes are 1-based because the array taken from Range.Formula starts at 1,1;
            // for example, cell (5,3) in a range that starts at (4,2) maps to (2,2).
            resultsRangeValues.SetValue(item.CellValue.GetValue<object>(), itemLocation.Row, itemLocation.Column);
            return true;
        }

        /// <summary>
        /// Excel will not update the value of an individual cell, so if the range only includes a single cell, we'll include the right cell
        /// </summary>
        /// <param name="rangeInfo">The range being updated</param>
        private static RangeInfo HandleOneCellUpdate(RangeInfo rangeInfo)
        {
            // Only a single cell is widened; larger ranges are returned as they are.
            if (rangeInfo.CellCount != 1)
            {
                return rangeInfo;
            }
            // columns are 1 indexed
            return new RangeInfo(rangeInfo.StartRow, rangeInfo.StartColumn, rangeInfo.EndRow, rangeInfo.EndColumn + 1);
        }

        /// <summary>
        /// Helper function to convert a spreadsheet address to an location in an array starting at 1,1
        /// </summary>
        private static CellAddress GetArrayLocation(CellAddress cellAddress, int startRow, int startColumn)
        {
            // our row and column are still 1 indexed
            return new CellAddress(cellAddress.Row - startRow + 1, cellAddress.Column - startColumn + 1);
        }
    }
}
