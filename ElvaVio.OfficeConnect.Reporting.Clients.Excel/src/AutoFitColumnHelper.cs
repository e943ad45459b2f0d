namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using ElvaVio.Common;
    using ElvaVio.Common.Office.Excel;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Class that contains methods to assist in auto-fitting columns.
    /// </summary>
    internal class AutoFitColumnHelper : IAutoFitColumn
    {
        /// <summary>
        /// The maximum column width to use when auto-fitting.
        /// </summary>
        private readonly int maximumColumnWidth;

        /// <summary>
        /// The worksheet that is displayed in the UI.
        /// </summary>
        private readonly Worksheet worksheet;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoFitColumnHelper" /> class.
        /// </summary>
        /// <param name="worksheet">The worksheet that is displayed in the UI.</param>
        /// <param name="maximumColumnWidth">
        /// The maximum column width to use when auto-fitting.
        /// </param>
        public AutoFitColumnHelper(Worksheet worksheet, int maximumColumnWidth)
        {
            this.worksheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));
            this.maximumColumnWidth = maximumColumnWidth;
        }

        /// <summary>
        /// Auto-fit the visible columns that contain the given cells.
        /// </summary>
        /// <param name="cells">The cells whose columns to auto-fit.</param>
        public void AutoFitColumnWidths(IEnumerable<CellAddress> cells)
        {
            // Unlike AutoFitColumns, an empty or null cell list throws here instead of returning
            // quietly.
            if (cells.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty", nameof(cells));
            }

            Range columnsToAutoFit = null;
            // Each column's width before the fit is recorded so that auto-fit can widen a column
            // but never narrow it.
            List<(Range column, double minWidth)> minWidthColumns = new List<(Range, double)>();
            foreach (int column in cells.Select(c => c.Column).Distinct())
            {
                Range range = worksheet.Columns[column];
                // Hidden columns are skipped so auto-fit does not change their width.
                if (!range.Hidden)
                {
                    columnsToAutoFit = worksheet.Union(columnsToAutoFit, range);
                    minWidthColumns.Add((range, range.ColumnWidth));
                }
            }

            // Every requested column is hidden, so there is nothing to fit.
            if (columnsToAutoFit == null)
            {
                return;
            }

            Range numberCells = null;
            try
            {
                // Only visible constant numeric cells drive the fit. Text and formulas do not
                // widen the columns.
                numberCells = columnsToAutoFit
                    .SpecialCells(XlCellType.xlCellTypeVisible, XlSpecialCellsValue.xlNumbers)
                    .SpecialCells(XlCellType.xlCellTypeConstants, XlSpecialCellsValue.xlNumbers);
                // Whole columns are fitted, but their width comes only from the numeric cells
                // found.
                numberCells?.EntireColumn.AutoFit();
            }
            catch (COMException ex) when (ex.ErrorCode == unchecked((int)0x800A03EC))
            {
            }

            // Each column ends no narrower than before and no wider than the maximum. For example,
            // with an old width of 10 and a maximum of 50, a fitted 8 goes back to 10 and a fitted
            // 70 is cut to 50.
            foreach ((Range column, double minWidth) column in minWidthColumns)
            {
                Range columnRange = column.column;
                double minWidth = column.minWidth;
                if ((double)columnRange.ColumnWidth < minWidth)
                {
                    columnRange.ColumnWidth = minWidth;
                }
                else if ((double)columnRange.ColumnWidth > (double)maximumColumnWidth)
                {
                    columnRange.ColumnWidth = maximumColumnWidth;
                }
            }
        }

        /// <summary>
        /// Auto-fit all the columns in the range given if they are visible.
        /// </summary>
        /// <param name="columns">the columns to auto fit</param>
        public void AutoFitColumns(IEnumerable<int> columns)
        {
            // A null or empty list is not an error here and simply does nothing.
            if (columns.IsNullOrEmpty())
            {
                return;
            }

            Range columnsToAutoFit = null;
            foreach (int column in columns)
            {
                Range range = worksheet.Columns[column];
                if (!range.Hidden)
                {
                    columnsToAutoFit = worksheet.Union(columnsToAutoFit, range);
                }
            }

            // Null when every column is hidden, in which case nothing is fitted.
            columnsToAutoFit?.EntireColumn.AutoFit();
        }
    }
}
