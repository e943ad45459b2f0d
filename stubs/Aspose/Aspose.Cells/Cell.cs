// Stand-in for Aspose.Cells.Cell and Style: a cell's value, its number format, the text Excel shows for it
// (the value formatted by its number format) and the merged area it lies in.
namespace Aspose.Cells
{
    public class Style
    {
        internal static readonly Style General = new Style(0, string.Empty);

        internal Style(int number, string custom)
        {
            Number = number;
            Custom = custom;
        }

        /// <summary>The built-in number format id (0 when the cell has a custom format).</summary>
        public int Number { get; }

        /// <summary>The custom number format code, or an empty string for a built-in format.</summary>
        public string Custom { get; }
    }

    public class Cell
    {
        private readonly Cells cells;
        private readonly Style style;

        internal Cell(Cells cells, int row, int column, object value, Style style)
        {
            this.cells = cells;
            Row = row;
            Column = column;
            Value = value;
            this.style = style;
        }

        public int Row { get; }

        public int Column { get; }

        /// <summary>The cell's A1 address, such as "B3".</summary>
        public string Name => CellsHelper.CellIndexToName(Row, Column);

        /// <summary>The value: a double, string or bool, or null for an empty cell.</summary>
        public object Value { get; }

        /// <summary>The text Excel shows for the value under the cell's number format.</summary>
        public string StringValue => NumberFormatter.Format(Value, style);

        public Style GetStyle()
        {
            return style;
        }

        /// <summary>The merged area the cell lies in, or null when it isn't merged.</summary>
        public Range GetMergedRange()
        {
            return cells.GetMergedArea(Row, Column);
        }
    }
}
