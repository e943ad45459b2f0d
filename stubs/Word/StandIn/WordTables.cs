// Plain in-memory stand-in of Word tables (Microsoft.Office.Interop.Word.Table, Rows, Columns, Cells):
// rows of cells over the story string of a WordDocument, each cell and row ending with "\r\a".
namespace OfficeStandIn.Word
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using W = Microsoft.Office.Interop.Word;

    internal sealed class WordTables : W.Tables
    {
        private readonly WordDocument document;
        private readonly List<TableItem> items;

        public WordTables(WordDocument document, List<TableItem> items)
        {
            this.document = document;
            this.items = items;
        }

        public int Count => items.Count;

        public W.Table this[int Index]
        {
            get
            {
                if (Index < 1 || Index > items.Count)
                {
                    throw new COMException("The requested member of the collection does not exist.");
                }

                return new WordTable(document, items[Index - 1]);
            }
        }

        public IEnumerator GetEnumerator() => items.Select(t => new WordTable(document, t)).ToList().GetEnumerator();
    }

    internal sealed class WordTable : W.Table
    {
        private readonly WordDocument document;

        public WordTable(WordDocument document, TableItem item)
        {
            this.document = document;
            Item = item;
        }

        internal TableItem Item { get; }

        public W.Range Range => new WordRange(document, Item.Start, Item.End);

        public W.Rows Rows => new WordRows(document, Item, Item.Rows.ToList());

        public W.Columns Columns => new WordColumns(document, Item, Enumerable.Range(0, Item.ColumnCount).ToList());

        public bool AllowAutoFit
        {
            get => Item.AllowAutoFit;
            set => Item.AllowAutoFit = value;
        }

        public W.Cell Cell(int Row, int Column)
        {
            RowItem row = Item.Rows.ElementAtOrDefault(Row - 1);
            CellItem cell = row?.Cells.ElementAtOrDefault(Column - 1);
            return cell == null ? throw new COMException("The requested member of the collection does not exist.") : new WordCell(document, Item, row, cell);
        }

        public void Select() => document.Window.Selection.SetSpan(Item.Start, Item.End);

        public void Delete() => document.DeleteTable(Item);

        /// <summary>
        /// Behavior is ignored in this stub: every call only sets AllowAutoFit and no column is
        /// resized, whereas Word resizes the columns as the behavior asks.
        /// </summary>
        public void AutoFitBehavior(W.WdAutoFitBehavior Behavior)
        {
            Item.AllowAutoFit = true;
        }

        public W.Table Split(object BeforeRow)
        {
            int index = BeforeRow is W.Row row ? row.Index : Convert.ToInt32(BeforeRow, CultureInfo.InvariantCulture);
            return new WordTable(document, document.SplitTable(Item, index - 1));
        }

        public override bool Equals(object obj) => obj is WordTable other && other.Item == Item;

        public override int GetHashCode() => Item.GetHashCode();
    }

    internal sealed class WordRows : W.Rows
    {
        private readonly WordDocument document;
        private readonly TableItem table;
        private readonly List<RowItem> rows;

        public WordRows(WordDocument document, TableItem table, List<RowItem> rows)
        {
            this.document = document;
            this.table = table;
            this.rows = rows;
        }

        public int Count => rows.Count;

        public W.Row this[int Index]
        {
            get
            {
                if (Index < 1 || Index > rows.Count)
                {
                    throw new COMException("The requested member of the collection does not exist.");
                }

                return new WordRow(document, table, rows[Index - 1]);
            }
        }

        public W.WdRowAlignment Alignment
        {
            get => table.Alignment;
            set => table.Alignment = value;
        }

        public W.Row Add(object BeforeRow = null)
        {
            int index = BeforeRow is WordRow before ? table.Rows.IndexOf(before.Item) : table.Rows.Count;
            return new WordRow(document, table, document.InsertRow(table, index));
        }

        public void Delete()
        {
            foreach (RowItem row in rows)
            {
                document.DeleteRow(table, row);
            }
        }

        public IEnumerator GetEnumerator() => rows.Select(r => new WordRow(document, table, r)).ToList().GetEnumerator();
    }

    internal sealed class WordRow : W.Row
    {
        private readonly WordDocument document;
        private readonly TableItem table;

        public WordRow(WordDocument document, TableItem table, RowItem item)
        {
            this.document = document;
            this.table = table;
            Item = item;
        }

        internal RowItem Item { get; }

        public int Index => table.Rows.IndexOf(Item) + 1;

        public bool IsFirst => Index == 1;

        public bool IsLast => Index == table.Rows.Count;

        public W.Range Range => new WordRange(document, Item.Start, Item.End);

        public W.Cells Cells => new WordCells(Item.Cells.Select(c => (W.Cell)new WordCell(document, table, Item, c)).ToList());

        public W.Row Next => IsLast ? null : new WordRow(document, table, table.Rows[Index]);

        public W.Row Previous => IsFirst ? null : new WordRow(document, table, table.Rows[Index - 2]);

        public W.Borders Borders => new WordBorders(table, Item);

        public void SetHeight(float RowHeight, W.WdRowHeightRule HeightRule)
        {
            Item.Height = RowHeight;
            Item.HeightRule = HeightRule;
        }

        public override bool Equals(object obj) => obj is WordRow other && other.Item == Item;

        public override int GetHashCode() => Item.GetHashCode();
    }

    internal sealed class WordColumns : W.Columns
    {
        private readonly WordDocument document;
        private readonly TableItem table;
        private readonly List<int> indexes;

        public WordColumns(WordDocument document, TableItem table, List<int> indexes)
        {
            this.document = document;
            this.table = table;
            this.indexes = indexes;
        }

        public int Count => indexes.Count;

        public W.Column this[int Index]
        {
            get
            {
                if (Index < 1 || Index > indexes.Count)
                {
                    throw new COMException("The requested member of the collection does not exist.");
                }

                return new WordColumn(document, table, indexes[Index - 1]);
            }
        }

        public void Delete()
        {
            foreach (int index in indexes.OrderByDescending(i => i))
            {
                document.DeleteColumn(table, index);
            }
        }

        public IEnumerator GetEnumerator() => indexes.Select(i => new WordColumn(document, table, i)).ToList().GetEnumerator();
    }

    internal sealed class WordColumn : W.Column
    {
        private readonly WordDocument document;
        private readonly TableItem table;
        private readonly int index;

        public WordColumn(WordDocument document, TableItem table, int index)
        {
            this.document = document;
            this.table = table;
            this.index = index;
        }

        /// <summary>
        /// Rows with too few cells for this index are skipped in this stub, whereas Word raises an
        /// error when a column of a table with mixed cell widths is accessed.
        /// </summary>
        public W.Cells Cells => new WordCells(table.Rows.Where(r => index < r.Cells.Count).Select(r => (W.Cell)new WordCell(document, table, r, r.Cells[index])).ToList());
    }

    internal sealed class WordCells : W.Cells
    {
        private readonly List<W.Cell> cells;

        public WordCells(List<W.Cell> cells)
        {
            this.cells = cells;
        }

        public int Count => cells.Count;

        public W.Cell this[int Index]
        {
            get
            {
                if (Index < 1 || Index > cells.Count)
                {
                    throw new COMException("The requested member of the collection does not exist.");
                }

                return cells[Index - 1];
            }
        }

        public IEnumerator GetEnumerator() => cells.GetEnumerator();
    }

    internal sealed class WordCell : W.Cell
    {
        private readonly WordDocument document;
        private readonly TableItem table;
        private readonly RowItem row;
        private readonly CellItem item;

        public WordCell(WordDocument document, TableItem table, RowItem row, CellItem item)
        {
            this.document = document;
            this.table = table;
            this.row = row;
            this.item = item;
        }

        public int RowIndex => table.Rows.IndexOf(row) + 1;

        public int ColumnIndex => row.Cells.IndexOf(item) + 1;

        public W.Row Row => new WordRow(document, table, row);

        public W.Column Column => new WordColumn(document, table, ColumnIndex - 1);

        /// <summary>The cell's text with its end mark "\r\a".</summary>
        public W.Range Range => new WordRange(document, item.Span.Start, item.Span.End);

        public W.Cell Next
        {
            get
            {
                int column = ColumnIndex;
                if (column < row.Cells.Count)
                {
                    return new WordCell(document, table, row, row.Cells[column]);
                }

                RowItem next = table.Rows.ElementAtOrDefault(RowIndex);
                return next == null || next.Cells.Count == 0 ? null : new WordCell(document, table, next, next.Cells[0]);
            }
        }

        public W.Cell Previous
        {
            get
            {
                int column = ColumnIndex;
                if (column > 1)
                {
                    return new WordCell(document, table, row, row.Cells[column - 2]);
                }

                RowItem previous = RowIndex > 1 ? table.Rows[RowIndex - 2] : null;
                return previous == null || previous.Cells.Count == 0 ? null : new WordCell(document, table, previous, previous.Cells[previous.Cells.Count - 1]);
            }
        }

        public float Width
        {
            get => item.Width;
            set => item.Width = value;
        }

        public override bool Equals(object obj) => obj is WordCell other && other.item == item;

        public override int GetHashCode() => item.GetHashCode();
    }

    /// <summary>The borders of a table, or of one row of it.</summary>
    internal sealed class WordBorders : W.Borders
    {
        private readonly TableItem table;
        private readonly RowItem row;

        public WordBorders(TableItem table, RowItem row)
        {
            this.table = table;
            this.row = row;
        }

        public W.WdLineStyle InsideLineStyle
        {
            get => row?.InsideLineStyle ?? table.InsideLineStyle;
            set
            {
                if (row != null)
                {
                    row.InsideLineStyle = value;
                }
                else
                {
                    table.InsideLineStyle = value;
                }
            }
        }

        public W.WdLineStyle OutsideLineStyle
        {
            get => row?.OutsideLineStyle ?? table.OutsideLineStyle;
            set
            {
                if (row != null)
                {
                    row.OutsideLineStyle = value;
                }
                else
                {
                    table.OutsideLineStyle = value;
                }
            }
        }
    }
}
