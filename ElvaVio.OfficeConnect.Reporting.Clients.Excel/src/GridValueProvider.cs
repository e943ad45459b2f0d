using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Common.Office.Excel;
using System;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    ///     This class was designed to improve the performance of resolving the cells values on the range.
    ///     Instead of calling the api for each cell we are getting the range at once.
    /// </summary>
    internal class GridValueProvider : IGridValueProvider
    {
        private readonly RangeInfo rangeInfo;
        private readonly Worksheet sheet;
        private object[,] values;

        private object[,] Values
        {
            get
            {
                // The block is read once on first use and cached, so later changes to the sheet
                // are not seen by this instance.
                if (this.values != null)
                {
                    return this.values;
                }

                // When the range holds a single cell the read is widened by one column, because
                // Value2 of one cell returns a scalar rather than an array and the cast to
                // object[,] would fail.
                var range = this.sheet.GetRange(this.rangeInfo.StartRow, this.rangeInfo.StartColumn, this.rangeInfo.EndRow,
                    this.rangeInfo.CellCount == 1 ? this.rangeInfo.EndColumn + 1 : this.rangeInfo.EndColumn);
                // ReSharper's interpretation of Value2 is wrong, want to suppress the hit of not having explicit cast
                this.values = (object[,]) range.Value2;
                return this.values;
            }
        }

        /// <summary>
        /// The range must not be empty; every later lookup is checked against it and offset from
        /// its start row and column.
        /// </summary>
        public GridValueProvider(Worksheet sheet, RangeInfo rangeInfo)
        {
            this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));

            if (rangeInfo.IsEmpty)
            {
                throw new ArgumentException("Value can't be empty.", nameof(rangeInfo));
            }

            this.rangeInfo = rangeInfo;
        }

        public object GetValue(CellAddress cellAddress)
        {
            if (cellAddress.IsEmpty)
            {
                throw new ArgumentException("Value can't be empty.", nameof(cellAddress));
            }

            // Only cells inside the range can be looked up, since the cached array covers nothing
            // else.
            if (!this.rangeInfo.IsInRange(cellAddress))
            {
                throw new ArgumentOutOfRangeException(nameof(cellAddress), "The cell is outside of the expected range.");
            }

            // Indexing of the array from the Excel API will always start at 1
            var rowIndex = cellAddress.Row - this.rangeInfo.StartRow + 1;
            // For example, with the range starting at row 5, column 3, cell (7, 4) maps to array
            // index [3, 2].
            var columnIndex = cellAddress.Column - this.rangeInfo.StartColumn + 1;

            return this.Values[rowIndex, columnIndex];
        }
    }
}
