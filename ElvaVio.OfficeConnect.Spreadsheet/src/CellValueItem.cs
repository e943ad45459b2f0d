using System;
using System.Diagnostics;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    /// <summary>
    /// A value to write to a cell, with the way to format it.
    /// </summary>
    [DebuggerDisplay("{CellAddress}: {CellValue}")]
    public class CellValueItem
    {
        public CellAddress CellAddress { get; }

        public CellValue CellValue { get; }

        public CellFormatting CellFormatting { get; }

        /// <summary>
        /// Uses CellFormatting.None when no formatting is given.
        /// </summary>
        public CellValueItem(CellAddress cellAddress, CellValue cellValue) : this(cellAddress, cellValue, CellFormatting.None)
        {
        }

        public CellValueItem(CellAddress cellAddress, CellValue cellValue, CellFormatting cellFormatting)
        {
            CellAddress = cellAddress;
            // Only the value is required; the address and the formatting are stored as given.
            CellValue = cellValue ?? throw new ArgumentNullException(nameof(cellValue));
            CellFormatting = cellFormatting;
        }
    }
}
