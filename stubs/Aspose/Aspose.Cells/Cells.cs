// Stand-in for Aspose.Cells.Cells and Row: the cells of one sheet read from the sheet's XML, with the rows the
// file holds (and whether they are hidden), column widths and merged areas.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Aspose.Cells
{
    public class Row
    {
        internal Row(int index, bool isHidden)
        {
            Index = index;
            IsHidden = isHidden;
        }

        public int Index { get; }

        public bool IsHidden { get; }
    }

    public class Cells
    {
        // Excel's default column width, in characters of the default font.
        private const double DefaultColumnWidth = 8.43;

        private readonly Worksheet worksheet;
        private readonly Dictionary<long, Cell> cells = new Dictionary<long, Cell>();
        private readonly Dictionary<int, Row> rows = new Dictionary<int, Row>();
        private readonly List<Tuple<int, int, double, bool>> columns = new List<Tuple<int, int, double, bool>>();
        private readonly List<Range> mergedAreas = new List<Range>();
        private double defaultWidth = DefaultColumnWidth;

        internal Cells(Worksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        /// <summary>The cell at a 0-based row and column; a cell the sheet doesn't hold is created empty.</summary>
        public Cell this[int row, int column]
        {
            get
            {
                var cell = GetCellOrNull(row, column);
                if (cell == null)
                {
                    cell = new Cell(this, row, column, null, Style.General);
                    cells[Key(row, column)] = cell;
                }
                return cell;
            }
        }

        /// <summary>The cell at an A1 address, such as "B3".</summary>
        public Cell this[string cellName]
        {
            get
            {
                int row, column;
                CellsHelper.CellNameToIndex(cellName, out row, out column);
                return this[row, column];
            }
        }

        public List<Range> MergedCells => mergedAreas;

        /// <summary>The row at a 0-based index, or null when the sheet holds nothing for that row.</summary>
        public Row GetRow(int rowIndex)
        {
            Row row;
            return rows.TryGetValue(rowIndex, out row) ? row : null;
        }

        /// <summary>The width of a column in characters; a hidden column has width 0.</summary>
        public double GetColumnWidth(int column)
        {
            var definition = columns.LastOrDefault(c => column >= c.Item1 && column <= c.Item2);
            if (definition == null)
            {
                return defaultWidth;
            }
            return definition.Item4 ? 0 : definition.Item3;
        }

        /// <summary>The width of a column in pixels at 96 dpi, for the default font (7 pixels a character).</summary>
        public int GetColumnWidthPixel(int column)
        {
            double width = GetColumnWidth(column);
            // This stub always counts 7 pixels a character, whatever the workbook's standard font,
            // unlike Aspose.Cells, which measures that font. The default width of 8.43 gives
            // truncate((256 × 8.43 + 18) / 256 × 7) = 59.
            return width <= 0 ? 0 : (int)Math.Truncate(((256 * width + Math.Truncate(128.0 / 7)) / 256) * 7);
        }

        internal Cell GetCellOrNull(int row, int column)
        {
            Cell cell;
            return cells.TryGetValue(Key(row, column), out cell) ? cell : null;
        }

        internal Range GetMergedArea(int row, int column)
        {
            return mergedAreas.FirstOrDefault(a => row >= a.FirstRow && row < a.FirstRow + a.RowCount
                && column >= a.FirstColumn && column < a.FirstColumn + a.ColumnCount);
        }

        internal void Read(X.Worksheet sheet, List<string> sharedStrings, List<Style> styles)
        {
            var format = sheet.GetFirstChild<X.SheetFormatProperties>();
            if (format?.DefaultColumnWidth != null)
            {
                defaultWidth = format.DefaultColumnWidth.Value;
            }
            else if (format?.BaseColumnWidth != null)
            {
                defaultWidth = format.BaseColumnWidth.Value + 0.43;
            }

            foreach (var column in sheet.Descendants<X.Column>())
            {
                columns.Add(Tuple.Create((int)column.Min.Value - 1, (int)column.Max.Value - 1,
                    column.Width?.Value ?? defaultWidth, column.Hidden?.Value ?? false));
            }

            int nextRow = 0;
            foreach (var rowElement in sheet.Descendants<X.Row>())
            {
                int rowIndex = rowElement.RowIndex != null ? (int)rowElement.RowIndex.Value - 1 : nextRow;
                nextRow = rowIndex + 1;
                rows[rowIndex] = new Row(rowIndex, rowElement.Hidden?.Value ?? false);

                int nextColumn = 0;
                foreach (var cellElement in rowElement.Elements<X.Cell>())
                {
                    int row = rowIndex, column = nextColumn;
                    if (cellElement.CellReference != null)
                    {
                        CellsHelper.CellNameToIndex(cellElement.CellReference.Value, out row, out column);
                    }
                    nextColumn = column + 1;
                    int styleIndex = (int)(cellElement.StyleIndex?.Value ?? 0);
                    var style = styleIndex < styles.Count ? styles[styleIndex] : Style.General;
                    cells[Key(row, column)] = new Cell(this, row, column, ReadValue(cellElement, sharedStrings), style);
                }
            }

            foreach (var mergeCell in sheet.Descendants<X.MergeCell>())
            {
                var parts = mergeCell.Reference.Value.Split(':');
                int firstRow, firstColumn, lastRow, lastColumn;
                CellsHelper.CellNameToIndex(parts[0], out firstRow, out firstColumn);
                CellsHelper.CellNameToIndex(parts[parts.Length - 1], out lastRow, out lastColumn);
                mergedAreas.Add(new Range(worksheet, firstRow, firstColumn, lastRow - firstRow + 1, lastColumn - firstColumn + 1, null));
            }
        }

        private static object ReadValue(X.Cell cell, List<string> sharedStrings)
        {
            var type = cell.DataType?.Value;
            if (type == X.CellValues.InlineString)
            {
                return cell.InlineString?.InnerText;
            }
            var text = cell.CellValue?.Text;
            if (text == null)
            {
                return null;
            }
            if (type == X.CellValues.SharedString)
            {
                int index;
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) && index < sharedStrings.Count
                    ? sharedStrings[index] : null;
            }
            if (type == X.CellValues.Boolean)
            {
                return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
            }
            if (type == X.CellValues.String || type == X.CellValues.Error)
            {
                return text;
            }
            double number;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : text;
        }

        private static long Key(int row, int column)
        {
            return ((long)row << 16) | (uint)column;
        }
    }
}
