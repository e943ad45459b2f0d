// Stand-in for Syncfusion.Grid.Windows' GridControl (a paid library): an owner-drawn grid of text cells.
// Row 0 is the column header row and column 0 the row header column, as in the real grid; cells are
// addressed grid[row, col]. A click on a row header selects that whole row, a click on a cell selects
// the cell and makes it the current cell; both raise SelectionChanged. Styles are kept, not drawn.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
    public enum GridRangeInfoType
    {
        None,
        Cells,
        Rows,
        Cols,
        Table,
    }

    public enum GridCellActivateAction
    {
        None,
        SetCurrent,
        ClickOnCell,
        DblClickOnCell,
    }

    public enum GridBorderStyle
    {
        None,
        Solid,
    }

    public enum GridHorizontalAlignment
    {
        Left,
        Center,
        Right,
    }

    public enum GridVerticalAlignment
    {
        Top,
        Middle,
        Bottom,
    }

    public enum GridSerializeCellsBehavior
    {
        SerializeAsRangeStylesIntoCode,
        SerializeIntoCode,
        SerializeIntoResource,
    }

    /// <summary>A range of cells: cells, whole rows, whole columns or the table; indexes are 1-based, 0 is a header.</summary>
    public class GridRangeInfo
    {
        private GridRangeInfo(GridRangeInfoType type, int top, int left, int bottom, int right)
        {
            RangeType = type;
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public static GridRangeInfo Empty { get; } = new GridRangeInfo(GridRangeInfoType.None, 0, 0, 0, 0);

        public GridRangeInfoType RangeType { get; }

        public int Top { get; }

        public int Left { get; }

        public int Bottom { get; }

        public int Right { get; }

        public bool IsRows => RangeType == GridRangeInfoType.Rows;

        public bool IsEmpty => RangeType == GridRangeInfoType.None;

        public static GridRangeInfo Cell(int row, int col) => new GridRangeInfo(GridRangeInfoType.Cells, row, col, row, col);

        public static GridRangeInfo Row(int row) => Rows(row, row);

        public static GridRangeInfo Rows(int top, int bottom) => new GridRangeInfo(GridRangeInfoType.Rows, Math.Min(top, bottom), 0, Math.Max(top, bottom), 0);

        /// <summary>Whether the other range lies wholly inside this one.</summary>
        public bool Contains(GridRangeInfo range)
        {
            if (range == null || IsEmpty || range.IsEmpty)
            {
                return false;
            }

            bool rows = range.Top >= Top && range.Bottom <= Bottom;
            switch (RangeType)
            {
                case GridRangeInfoType.Table:
                    return true;
                case GridRangeInfoType.Rows:
                    return rows;
                case GridRangeInfoType.Cols:
                    return range.Left >= Left && range.Right <= Right && range.RangeType != GridRangeInfoType.Rows;
                default:
                    return range.RangeType == GridRangeInfoType.Cells && rows && range.Left >= Left && range.Right <= Right;
            }
        }

        public override string ToString() => RangeType + " R" + Top + "C" + Left + ":R" + Bottom + "C" + Right;
    }

    public class GridRangeInfoList : List<GridRangeInfo>
    {
    }

    /// <summary>The format of grid cells copied to the clipboard or dragged from a grid.</summary>
    public class GridData
    {
    }

    public class GridBorder
    {
        public GridBorder(GridBorderStyle style)
        {
            Style = style;
        }

        public GridBorderStyle Style { get; }
    }

    public class GridBordersInfo
    {
        public GridBorder Top { get; set; }

        public GridBorder Bottom { get; set; }

        public GridBorder Left { get; set; }

        public GridBorder Right { get; set; }
    }

    public class GridFontInfo
    {
        public bool Bold { get; set; }

        public string Facename { get; set; }
    }

    /// <summary>The style of a cell or base style; the stand-in draws its Text and keeps the rest.</summary>
    public class GridStyleInfo
    {
        public string Text { get; set; } = string.Empty;

        public string CellType { get; set; }

        public string BaseStyle { get; set; }

        public GridBordersInfo Borders { get; } = new GridBordersInfo();

        public GridFontInfo Font { get; } = new GridFontInfo();

        public GridHorizontalAlignment HorizontalAlignment { get; set; }

        public GridVerticalAlignment VerticalAlignment { get; set; }
    }

    public class GridBaseStyle
    {
        public string Name { get; set; }

        public GridStyleInfo StyleInfo { get; } = new GridStyleInfo();
    }

    public class GridBaseStylesMap : List<GridBaseStyle>
    {
    }

    /// <summary>A cell's initial style as the designer writes it.</summary>
    public class GridCellInfo
    {
        public int Row { get; set; }

        public int Col { get; set; }

        public GridStyleInfo StyleInfo { get; } = new GridStyleInfo();
    }

    public class GridColWidth
    {
        public GridColWidth(int index, int width)
        {
            Index = index;
            Width = width;
        }

        public int Index { get; }

        public int Width { get; }
    }

    public class GridRowHeight
    {
        public GridRowHeight(int index, int height)
        {
            Index = index;
            Height = height;
        }

        public int Index { get; }

        public int Height { get; }
    }

    /// <summary>Column widths or row heights by index; an index without its own size has the default.</summary>
    public class GridSizes
    {
        private readonly Dictionary<int, int> sizes = new Dictionary<int, int>();
        private readonly Func<int> defaultSize;
        private readonly Action<GridRangeInfo> resizeToFit;

        internal GridSizes(Func<int> defaultSize, Action<GridRangeInfo> resizeToFit)
        {
            this.defaultSize = defaultSize;
            this.resizeToFit = resizeToFit;
        }

        public int this[int index]
        {
            get => sizes.TryGetValue(index, out int size) ? size : defaultSize();
            set => sizes[index] = Math.Max(0, value);
        }

        /// <summary>The sum of the sizes from one index to another, both included.</summary>
        public int GetTotal(int from, int to)
        {
            int total = 0;
            for (int i = from; i <= to; i++)
            {
                total += this[i];
            }

            return total;
        }

        /// <summary>Fits the rows of the range to their text.</summary>
        public void ResizeToFit(GridRangeInfo range) => resizeToFit?.Invoke(range);
    }

    public class GridModelOptions
    {
        /// <summary>
        /// Ignored in this stub: a click on a cell selects only that cell, while the real grid
        /// selects whole rows when a list-box selection mode is set.
        /// </summary>
        public SelectionMode ListBoxSelectionMode { get; set; } = SelectionMode.None;
    }

    /// <summary>The grid's data: counts, sizes, options.</summary>
    public class GridModel
    {
        private readonly GridControl grid;

        internal GridModel(GridControl grid)
        {
            this.grid = grid;
        }

        public int RowCount => grid.RowCount;

        public int ColCount => grid.ColCount;

        public GridSizes ColWidths => grid.ColWidths;

        public GridSizes RowHeights => grid.RowHeights;

        public GridModelOptions Options { get; } = new GridModelOptions();
    }

    public class GridCurrentCell
    {
        public int RowIndex { get; internal set; } = -1;

        public int ColIndex { get; internal set; } = -1;
    }

    /// <summary>The selected ranges of a grid.</summary>
    public class GridSelections
    {
        private readonly GridControl grid;
        private readonly GridRangeInfoList ranges = new GridRangeInfoList();

        internal GridSelections(GridControl grid)
        {
            this.grid = grid;
        }

        public void Clear()
        {
            if (ranges.Count > 0)
            {
                ranges.Clear();
                grid.OnSelectionChanged(GridRangeInfo.Empty);
            }
        }

        public void Add(GridRangeInfo range)
        {
            ranges.Add(range);
            grid.OnSelectionChanged(range);
        }

        public bool GetSelectedRanges(out GridRangeInfoList rangeList, bool consideringCurrentCell)
        {
            rangeList = new GridRangeInfoList();
            rangeList.AddRange(ranges);
            if (rangeList.Count == 0 && consideringCurrentCell && grid.CurrentCell.RowIndex > 0 && grid.CurrentCell.ColIndex > 0)
            {
                rangeList.Add(GridRangeInfo.Cell(grid.CurrentCell.RowIndex, grid.CurrentCell.ColIndex));
            }

            return rangeList.Count > 0;
        }

        internal void Set(GridRangeInfo range)
        {
            ranges.Clear();
            Add(range);
        }
    }

    public class GridSelectionChangedEventArgs : EventArgs
    {
        public GridSelectionChangedEventArgs(GridRangeInfo range)
        {
            Range = range;
        }

        public GridRangeInfo Range { get; }
    }

    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);

    public class GridCellInfoCollection : List<GridCellInfo>
    {
    }

    public class GridColWidthCollection : List<GridColWidth>
    {
    }

    public class GridRowHeightCollection : List<GridRowHeight>
    {
    }

    /// <summary>An owner-drawn grid of text cells with header row 0 and header column 0.</summary>
    public class GridControl : Control, ISupportInitialize
    {
        private readonly Dictionary<(int Row, int Col), GridStyleInfo> cells = new Dictionary<(int Row, int Col), GridStyleInfo>();
        private int updating;

        public GridControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            // Columns get no fit action, so ColWidths.ResizeToFit does nothing in this stub,
            // unlike the real grid, which sizes the columns to their content.
            ColWidths = new GridSizes(() => DefaultColWidth, null);
            RowHeights = new GridSizes(() => DefaultRowHeight, FitRows);
            Model = new GridModel(this);
            Selections = new GridSelections(this);
            BackColor = SystemColors.Window;
        }

        public event GridSelectionChangedEventHandler SelectionChanged;

        public event EventHandler CurrentCellActivated;

        public int RowCount { get; set; }

        public int ColCount { get; set; }

        /// <summary>
        /// This stub has no cell editing at all, so ReadOnly changes nothing here, while the real
        /// grid lets users edit cells unless it is set.
        /// </summary>
        public bool ReadOnly { get; set; }

        public int DefaultRowHeight { get; set; } = 20;

        public int DefaultColWidth { get; set; } = 64;

        public GridSizes ColWidths { get; }

        public GridSizes RowHeights { get; }

        public GridModel Model { get; }

        public GridSelections Selections { get; }

        public GridCurrentCell CurrentCell { get; } = new GridCurrentCell();

        /// <summary>
        /// Ignored in this stub: every click on a cell raises CurrentCellActivated, while the real
        /// grid activates the current cell as this setting says.
        /// </summary>
        public GridCellActivateAction ActivateCurrentCellBehavior { get; set; }

        public GridBaseStylesMap BaseStylesMap { get; } = new GridBaseStylesMap();

        public GridColWidthCollection ColWidthEntries { get; } = new GridColWidthCollection();

        public GridRowHeightCollection RowHeightEntries { get; } = new GridRowHeightCollection();

        public GridCellInfoCollection GridCells { get; } = new GridCellInfoCollection();

        public MouseButtons DragSelectedCellsMouseButtonsMask { get; set; }

        public bool ExcelLikeCurrentCell { get; set; }

        public bool ExcelLikeSelectionFrame { get; set; }

        public bool NumberedColHeaders { get; set; } = true;

        public GridSerializeCellsBehavior SerializeCellsBehavior { get; set; }

        public bool SmartSizeBox { get; set; }

        public bool UseRightToLeftCompatibleTextBox { get; set; }

        /// <summary>Whether the rows are taller than the grid, so that a vertical scroll bar shows.</summary>
        public bool VScroll => RowHeights.GetTotal(0, RowCount) > Height;

        /// <summary>The style (and text) of a cell.</summary>
        public GridStyleInfo this[int row, int col]
        {
            get
            {
                if (!cells.TryGetValue((row, col), out GridStyleInfo style))
                {
                    style = new GridStyleInfo();
                    cells.Add((row, col), style);
                }

                return style;
            }
        }

        public void BeginInit()
        {
        }

        /// <summary>Takes over the designer's cell texts, column widths and row heights.</summary>
        public void EndInit()
        {
            foreach (GridCellInfo cell in GridCells)
            {
                // Only the text of the designer's cells is taken over; the real grid applies their
                // whole style.
                this[cell.Row, cell.Col].Text = cell.StyleInfo.Text;
            }

            foreach (GridColWidth width in ColWidthEntries)
            {
                ColWidths[width.Index] = width.Width;
            }

            foreach (GridRowHeight height in RowHeightEntries)
            {
                RowHeights[height.Index] = height.Height;
            }
        }

        public void BeginUpdate() => updating++;

        public void EndUpdate()
        {
            if (updating > 0 && --updating == 0)
            {
                Invalidate();
            }
        }

        /// <summary>The row and column at a point of the grid; -1 where the point is beyond the cells.</summary>
        public bool PointToRowCol(Point point, out int rowIndex, out int colIndex)
        {
            rowIndex = Find(point.Y, RowHeights, RowCount);
            colIndex = Find(point.X, ColWidths, ColCount);
            return rowIndex >= 0 && colIndex >= 0;
        }

        /// <summary>The client rectangle a range covers.</summary>
        public Rectangle RangeInfoToRectangle(GridRangeInfo range)
        {
            int top = RowHeights.GetTotal(0, range.Top - 1);
            int height = RowHeights.GetTotal(range.Top, range.Bottom);
            if (range.IsRows)
            {
                return new Rectangle(0, top, ColWidths.GetTotal(0, ColCount), height);
            }

            return new Rectangle(ColWidths.GetTotal(0, range.Left - 1), top, ColWidths.GetTotal(range.Left, range.Right), height);
        }

        internal void OnSelectionChanged(GridRangeInfo range)
        {
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(range));
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (!PointToRowCol(e.Location, out int row, out int col) || row == 0)
            {
                return;
            }

            if (col == 0)
            {
                Selections.Set(GridRangeInfo.Row(row));
                return;
            }

            CurrentCell.RowIndex = row;
            CurrentCell.ColIndex = col;
            Selections.Set(GridRangeInfo.Cell(row, col));
            CurrentCellActivated?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            GridRangeInfoList selected;
            Selections.GetSelectedRanges(out selected, false);
            using (var header = new SolidBrush(SystemColors.Control))
            using (var highlight = new SolidBrush(SystemColors.Highlight))
            using (var text = new SolidBrush(ForeColor))
            using (var lines = new Pen(SystemColors.ControlDark))
            {
                int y = 0;
                for (int row = 0; row <= RowCount && y < Height; y += RowHeights[row++])
                {
                    int x = 0;
                    for (int col = 0; col <= ColCount && x < Width; x += ColWidths[col++])
                    {
                        var cell = new Rectangle(x, y, ColWidths[col], RowHeights[row]);
                        bool isSelected = selected.Any(r => r.Contains(GridRangeInfo.Cell(row, col)));
                        if (row == 0 || col == 0 || isSelected)
                        {
                            e.Graphics.FillRectangle(isSelected ? highlight : header, cell);
                        }

                        e.Graphics.DrawRectangle(lines, cell);
                        // Only Text is drawn: font, borders, alignment, cell type and base styles
                        // are ignored, unlike the real grid. Column headers without text are drawn
                        // blank here, while the real grid labels them (with numbers when
                        // NumberedColHeaders is set).
                        string value = cells.TryGetValue((row, col), out GridStyleInfo style) ? style.Text : (col == 0 && row > 0 ? row.ToString() : string.Empty);
                        e.Graphics.DrawString(value, Font, text, cell);
                    }
                }
            }

            base.OnPaint(e);
        }

        private static int Find(int offset, GridSizes sizes, int count)
        {
            if (offset < 0)
            {
                return -1;
            }

            for (int i = 0, end = 0; i <= count; i++)
            {
                end += sizes[i];
                if (offset < end)
                {
                    return i;
                }
            }

            return -1;
        }

        // A row is as tall as its tallest cell's text, wrapped to its column's width.
        private void FitRows(GridRangeInfo range)
        {
            if (!IsHandleCreated && Width == 0)
            {
                return;
            }

            using (Graphics graphics = CreateGraphics())
            {
                for (int row = range.Top; row <= Math.Min(range.Bottom, RowCount); row++)
                {
                    int height = DefaultRowHeight;
                    for (int col = 0; col <= ColCount; col++)
                    {
                        if (cells.TryGetValue((row, col), out GridStyleInfo style) && !string.IsNullOrEmpty(style.Text))
                        {
                            height = Math.Max(height, (int)Math.Ceiling(graphics.MeasureString(style.Text, Font, Math.Max(1, ColWidths[col])).Height) + 4);
                        }
                    }

                    RowHeights[row] = height;
                }
            }
        }
    }
}
