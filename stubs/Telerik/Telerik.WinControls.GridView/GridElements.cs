// Stand-in for Telerik.WinControls.GridView (a paid library): the grid's visual elements (rows, cells, the
// table view), the check-box editor and the grid's event arguments and handlers.
using System;
using System.ComponentModel;

namespace Telerik.WinControls.UI
{
    public class GridRowElement : RadElement
    {
        public GridRowElement(GridViewRowInfo rowInfo)
        {
            RowInfo = rowInfo;
        }

        /// <summary>The row shown, or null for the header row.</summary>
        public GridViewRowInfo RowInfo { get; }
    }

    public class GridCellElement : RadElement
    {
        public GridCellElement(GridViewColumn column, GridRowElement row)
        {
            ColumnInfo = column;
            RowElement = row;
        }

        public GridViewColumn ColumnInfo { get; }

        public GridRowElement RowElement { get; }

        public GridViewRowInfo RowInfo => RowElement?.RowInfo;

        /// <summary>The row's index in the grid's Rows, or -1 for a header cell.</summary>
        public int RowIndex => RowInfo?.Index ?? -1;

        public int ColumnIndex => ColumnInfo?.Index ?? -1;

        /// <summary>The cell's value; setting it changes the row's value.</summary>
        public object Value
        {
            get { return RowInfo?.Cells[ColumnIndex].Value; }
            set
            {
                if (RowInfo != null)
                {
                    RowInfo.Cells[ColumnIndex].Value = value;
                }
            }
        }
    }

    public class GridDataCellElement : GridCellElement
    {
        public GridDataCellElement(GridViewColumn column, GridRowElement row) : base(column, row)
        {
        }
    }

    public class GridHeaderCellElement : GridCellElement
    {
        public GridHeaderCellElement(GridViewColumn column, GridRowElement row) : base(column, row)
        {
        }
    }

    /// <summary>The table view of a grid: scrolls rows into view.</summary>
    public class GridTableElement : RadElement
    {
        private readonly RadGridView grid;

        internal GridTableElement(RadGridView grid)
        {
            this.grid = grid;
        }

        public void ScrollToRow(GridViewRowInfo row)
        {
            grid.ScrollToRow(row);
        }
    }

    /// <summary>The editor of a check-box cell; the sender of ValueChanging for such cells.</summary>
    public class RadCheckBoxEditor
    {
        public RadCheckBoxEditor(GridCellElement ownerElement)
        {
            OwnerElement = ownerElement;
        }

        public GridCellElement OwnerElement { get; }
    }

    public class GridViewCellEventArgs : EventArgs
    {
        public GridViewCellEventArgs(GridViewRowInfo row, GridViewColumn column)
        {
            Row = row;
            Column = column;
        }

        public GridViewRowInfo Row { get; }

        public GridViewColumn Column { get; }

        /// <summary>The row's index in the grid's Rows, or -1 for the header.</summary>
        public int RowIndex => Row?.Index ?? -1;

        public int ColumnIndex => Column?.Index ?? -1;
    }

    public delegate void GridViewCellEventHandler(object sender, GridViewCellEventArgs e);

    public class CellFormattingEventArgs : GridViewCellEventArgs
    {
        public CellFormattingEventArgs(GridCellElement cellElement) : base(cellElement.RowInfo, cellElement.ColumnInfo)
        {
            CellElement = cellElement;
        }

        public GridCellElement CellElement { get; }
    }

    public delegate void CellFormattingEventHandler(object sender, CellFormattingEventArgs e);

    public class GridViewCreateCellEventArgs : EventArgs
    {
        public GridViewCreateCellEventArgs(GridRowElement row, GridViewColumn column, Type cellType)
        {
            Row = row;
            Column = column;
            CellType = cellType;
        }

        public GridRowElement Row { get; }

        public GridViewColumn Column { get; }

        /// <summary>The element type the grid is about to create.</summary>
        public Type CellType { get; }

        /// <summary>The element to use instead of the grid's own; null keeps the grid's.</summary>
        public GridCellElement CellElement { get; set; }
    }

    public delegate void GridViewCreateCellEventHandler(object sender, GridViewCreateCellEventArgs e);

    public class ValueChangingEventArgs : CancelEventArgs
    {
        public ValueChangingEventArgs(object newValue, object oldValue)
        {
            NewValue = newValue;
            OldValue = oldValue;
        }

        public object NewValue { get; set; }

        public object OldValue { get; }
    }

    public delegate void ValueChangingEventHandler(object sender, ValueChangingEventArgs e);
}
