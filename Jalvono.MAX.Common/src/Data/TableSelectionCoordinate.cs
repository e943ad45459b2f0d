using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Coordinates of a table selection.
    /// </summary>
    public class TableSelectionCoordinate
    {
        /// <summary>
        /// CellAddress of the start of the selection.
        /// </summary>
        public CellAddress Start { get; set; }
        /// <summary>
        /// CellAddress of the end of the selection.
        /// </summary>
        public CellAddress End { get; set; }
        /// <summary>
        /// Number of rows selected.
        /// </summary>
        public int RowCount { get; set; }
        /// <summary>
        /// Number of columns selected.
        /// </summary>
        public int ColumnCount { get; set; }
        /// <summary>
        /// Number of cells selected.
        /// </summary>
        public int CellCount { get; set; }
        /// <summary>
        /// Number of rows in the entire table.
        /// </summary>
        public int EntireTableRowCount { get; set; }
        /// <summary>
        /// Number of columns in the entire table.
        /// </summary>
        public int EntireTableColumnCount { get; set; }
        /// <summary>
        /// Number of cells in the entire table.
        /// </summary>
        public int EntireTableCellCount { get; set; }
    }
}
