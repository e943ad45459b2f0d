using System;
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Crossfire.DesignerControls.HTML_Editor;
using Briterel.Crossfire.WordDesigner.Extensions;
using Word = Microsoft.Office.Interop.Word;

namespace Briterel.Crossfire.WordDesigner
{
    public partial class WordClientTable
    {
        /// <summary>
        /// Adds the column row at the top of the table and hides it. The table is rebuilt, so the
        /// ref parameter is pointed at the new table.
        /// </summary>
        public void AddHiddenTopRow(ref Word.Table table)
        {
            AddFirstRow(ref table);
            Word.Row firstRow = table.Rows[1];
            FormatColumnRow(ref firstRow);
        }

        /// <summary>
        /// Reads the table into this instance: its size, cell values, column spans, column widths,
        /// row heights and place on the page. With addFirstRow, the hidden column row is added first.
        /// </summary>
        public bool ParseWordTable(ref Word.Table table, bool addFirstRow)
        {
            if (addFirstRow)
            {
                AddHiddenTopRow(ref table);
            }

            WordTable = table;
            numRows = table.Rows.Count;
            numColumns = GetMaxColumns(table);
            ColSpans = new int[numRows, numColumns];
            FindRowWithMostCells(table);

            TableHeight = 0;
            for (int row = 1; row <= numRows; row++)
            {
                Word.Row wordRow = table.Rows[row];
                int column = 1;
                foreach (Word.Cell cell in wordRow.Cells)
                {
                    // A row with fewer cells than the widest one spans the rest in its last cell.
                    ColSpans[row - 1, column - 1] = column == wordRow.Cells.Count ? numColumns - column + 1 : 1;
                    cellValues[new CellAddress(row, column)] = new ClientCellValue(cell.Value(), false);
                    column++;
                }

                float height = GetRowHeight(wordRow);
                rowHeights[row] = (int)Math.Truncate(height);
                TableHeight += Math.Max(height, 0);
            }

            TableTop = GetTableTop(table);
            TableLeft = GetTableLeft(table);
            return true;
        }
    }
}
