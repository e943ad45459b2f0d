// Stand-in for Aspose.Cells.Range: a rectangular area of one sheet, by 0-based first row and column and size.
namespace Aspose.Cells
{
    public class Range
    {
        internal Range(Worksheet worksheet, int firstRow, int firstColumn, int rowCount, int columnCount, string name)
        {
            Worksheet = worksheet;
            FirstRow = firstRow;
            FirstColumn = firstColumn;
            RowCount = rowCount;
            ColumnCount = columnCount;
            Name = name;
        }

        public Worksheet Worksheet { get; }

        /// <summary>The defined name the range was got by, or null.</summary>
        public string Name { get; }

        public int FirstRow { get; }

        public int FirstColumn { get; }

        public int RowCount { get; }

        public int ColumnCount { get; }

        /// <summary>The range's address, such as "B2:D5".</summary>
        public string Address => RowCount == 1 && ColumnCount == 1
            ? CellsHelper.CellIndexToName(FirstRow, FirstColumn)
            : CellsHelper.CellIndexToName(FirstRow, FirstColumn) + ":" + CellsHelper.CellIndexToName(FirstRow + RowCount - 1, FirstColumn + ColumnCount - 1);

        /// <summary>
        /// The cell at an offset (0-based) inside the range, or null when the sheet holds no such cell.
        /// </summary>
        public Cell GetCellOrNull(int rowOffset, int columnOffset)
        {
            return Worksheet.Cells.GetCellOrNull(FirstRow + rowOffset, FirstColumn + columnOffset);
        }

        public Cell this[int rowOffset, int columnOffset] => Worksheet.Cells[FirstRow + rowOffset, FirstColumn + columnOffset];
    }
}
