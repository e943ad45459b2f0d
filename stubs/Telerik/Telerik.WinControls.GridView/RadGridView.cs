// Stand-in for Telerik.WinControls.GridView's RadGridView (a paid library): a thin layer over the WinForms
// DataGridView. The template's columns and rows are shown in the DataGridView (each view row's Tag is its
// GridViewRowInfo, so sorting the view leaves Rows in their order); user edits go back into the rows, and the
// DataGridView's events are raised as the grid's own, with cell elements as Telerik hands them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public class RadGridView : RadControl, ISupportInitialize
    {
        private readonly DataGridView view;
        private readonly Dictionary<int, GridCellElement> headerElements = new Dictionary<int, GridCellElement>();
        private readonly HashSet<Tuple<GridViewRowInfo, int>> disabledCells = new HashSet<Tuple<GridViewRowInfo, int>>();

        public RadGridView()
        {
            view = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                BorderStyle = BorderStyle.None,
            };
            MasterTemplate = new GridViewTemplate(this);
            Controls.Add(view);

            view.CellClick += (s, e) => CellClick?.Invoke(this, CellArgs(e.RowIndex, e.ColumnIndex));
            view.CellEndEdit += (s, e) => CellEndEdit?.Invoke(this, CellArgs(e.RowIndex, e.ColumnIndex));
            view.CellValueChanged += OnViewCellValueChanged;
            view.CurrentCellDirtyStateChanged += OnViewCurrentCellDirtyStateChanged;
            view.CellContentClick += OnViewCellContentClick;
            view.CellFormatting += OnViewCellFormatting;
            view.CellPainting += OnViewCellPainting;
            view.CellToolTipTextNeeded += OnViewCellToolTipTextNeeded;
            view.ColumnHeaderMouseClick += OnViewColumnHeaderMouseClick;
            view.MouseMove += (s, e) => OnMouseMove(e);
            view.DataError += (s, e) => e.ThrowException = false;
        }

        public event GridViewCellEventHandler CellClick;
        public event GridViewCellEventHandler CellEndEdit;
        public event CellFormattingEventHandler CellFormatting;
        public event GridViewCreateCellEventHandler CreateCell;
        public event ValueChangingEventHandler ValueChanging;
        public event ToolTipTextNeededEventHandler ToolTipTextNeeded;

        public GridViewTemplate MasterTemplate { get; }

        public GridViewColumnCollection Columns => MasterTemplate.Columns;

        public GridViewRowCollection Rows => MasterTemplate.Rows;

        public GridViewRowInfo CurrentRow => view.CurrentRow?.Tag as GridViewRowInfo;

        public RadElement CurrentView => new GridTableElement(this);

        public bool AutoSizeRows
        {
            get { return view.AutoSizeRowsMode == DataGridViewAutoSizeRowsMode.AllCells; }
            set { view.AutoSizeRowsMode = value ? DataGridViewAutoSizeRowsMode.AllCells : DataGridViewAutoSizeRowsMode.None; }
        }

        /// <summary>
        /// EnterKeyMode, ShowCellErrors, ShowRowErrors and ShowGroupPanel are only stored in this
        /// stub. In Telerik they decide where Enter moves and whether error marks and the group
        /// panel are shown.
        /// </summary>
        public RadGridViewEnterKeyMode EnterKeyMode { get; set; }

        public bool ShowCellErrors { get; set; }

        public bool ShowRowErrors { get; set; }

        public bool ShowGroupPanel { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        protected override RadElement GetElementAtPoint(Point point)
        {
            var hit = view.HitTest(point.X, point.Y);
            if (hit.Type == DataGridViewHitTestType.Cell)
            {
                return DataCell(hit.RowIndex, hit.ColumnIndex);
            }
            if (hit.Type == DataGridViewHitTestType.ColumnHeader)
            {
                return HeaderCell(hit.ColumnIndex);
            }
            return null;
        }

        internal void ColumnAdded(GridViewDataColumn column)
        {
            DataGridViewColumn viewColumn;
            if (column is GridViewCheckBoxColumn)
            {
                viewColumn = new DataGridViewCheckBoxColumn();
            }
            else if (column is GridViewComboBoxColumn)
            {
                viewColumn = new DataGridViewComboBoxColumn { DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox };
            }
            else
            {
                viewColumn = new DataGridViewTextBoxColumn();
            }
            view.Columns.Add(viewColumn);
            ColumnChanged(column);
        }

        internal void ColumnChanged(GridViewColumn column)
        {
            if (column.Index < 0 || column.Index >= view.Columns.Count)
            {
                return;
            }
            var viewColumn = view.Columns[column.Index];
            viewColumn.Name = column.Name;
            viewColumn.HeaderText = column.HeaderText ?? column.Name;
            viewColumn.Visible = column.IsVisible;
            viewColumn.ReadOnly = column.ReadOnly;
            viewColumn.MinimumWidth = Math.Max(2, column.MinWidth);
            viewColumn.Width = Math.Max(viewColumn.MinimumWidth, column.Width);
            viewColumn.FillWeight = Math.Max(1, column.Width);
            viewColumn.DefaultCellStyle.Alignment = Alignment(column.TextAlignment);
            viewColumn.DefaultCellStyle.WrapMode = column.WrapText ? DataGridViewTriState.True : DataGridViewTriState.False;
            viewColumn.SortMode = MasterTemplate.EnableSorting && column.AllowSort
                ? DataGridViewColumnSortMode.Automatic : DataGridViewColumnSortMode.NotSortable;
            var combo = viewColumn as DataGridViewComboBoxColumn;
            var comboColumn = column as GridViewComboBoxColumn;
            if (combo != null && comboColumn != null && !ReferenceEquals(combo.DataSource, comboColumn.DataSource))
            {
                combo.DataSource = comboColumn.DataSource;
            }
        }

        internal void OptionsChanged()
        {
            view.AutoSizeColumnsMode = MasterTemplate.AutoSizeColumnsMode == GridViewAutoSizeColumnsMode.Fill
                ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            view.SelectionMode = MasterTemplate.SelectionMode == GridViewSelectionMode.FullRowSelect
                ? DataGridViewSelectionMode.FullRowSelect : DataGridViewSelectionMode.CellSelect;
            view.AlternatingRowsDefaultCellStyle.BackColor = MasterTemplate.EnableAlternatingRowColor ? SystemColors.ControlLight : Color.Empty;
            foreach (var column in Columns)
            {
                ColumnChanged(column);
            }
        }

        internal void RowAdded(GridViewRowInfo row)
        {
            var values = new object[view.Columns.Count];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = row.GetValue(i);
            }
            int index = view.Rows.Add(values);
            view.Rows[index].Tag = row;
        }

        internal void RowsCleared()
        {
            view.Rows.Clear();
            disabledCells.Clear();
        }

        internal void CellValueSet(GridViewRowInfo row, int columnIndex, object value)
        {
            var viewRow = FindViewRow(row);
            if (viewRow != null)
            {
                viewRow.Cells[columnIndex].Value = value;
            }
        }

        internal void MakeCurrent(GridViewRowInfo row)
        {
            var viewRow = FindViewRow(row);
            if (viewRow == null)
            {
                return;
            }
            foreach (DataGridViewCell cell in viewRow.Cells)
            {
                if (cell.Visible)
                {
                    view.CurrentCell = cell;
                    return;
                }
            }
        }

        internal void ScrollToRow(GridViewRowInfo row)
        {
            var viewRow = FindViewRow(row);
            if (viewRow != null && view.Rows.Count > 0)
            {
                view.FirstDisplayedScrollingRowIndex = viewRow.Index;
            }
        }

        private DataGridViewRow FindViewRow(GridViewRowInfo row)
        {
            foreach (DataGridViewRow viewRow in view.Rows)
            {
                if (viewRow.Tag == row)
                {
                    return viewRow;
                }
            }
            return null;
        }

        private GridViewRowInfo RowAt(int viewRowIndex)
        {
            return viewRowIndex >= 0 && viewRowIndex < view.Rows.Count ? view.Rows[viewRowIndex].Tag as GridViewRowInfo : null;
        }

        private GridViewColumn ColumnAt(int columnIndex)
        {
            return columnIndex >= 0 && columnIndex < Columns.Count ? Columns[columnIndex] : null;
        }

        private GridViewCellEventArgs CellArgs(int viewRowIndex, int columnIndex)
        {
            return new GridViewCellEventArgs(RowAt(viewRowIndex), ColumnAt(columnIndex));
        }

        private GridDataCellElement DataCell(int viewRowIndex, int columnIndex)
        {
            var row = RowAt(viewRowIndex);
            var column = ColumnAt(columnIndex);
            if (row == null || column == null)
            {
                return null;
            }
            var cell = new GridDataCellElement(column, new GridRowElement(row));
            cell.Enabled = !disabledCells.Contains(Tuple.Create(row, columnIndex));
            return cell;
        }

        private GridCellElement HeaderCell(int columnIndex)
        {
            var column = ColumnAt(columnIndex);
            if (column == null)
            {
                return null;
            }
            GridCellElement element;
            if (!headerElements.TryGetValue(columnIndex, out element))
            {
                // The header cell is created when it is first shown, and CreateCell may hand another one.
                var args = new GridViewCreateCellEventArgs(new GridRowElement(null), column, typeof(GridHeaderCellElement));
                // Only header cells raise CreateCell in this stub, once per column index. Telerik
                // raises it for data cells as well.
                CreateCell?.Invoke(this, args);
                element = args.CellElement ?? new GridHeaderCellElement(column, args.Row);
                headerElements[columnIndex] = element;
            }
            return element;
        }

        private void OnViewCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex == -1 && e.ColumnIndex >= 0)
            {
                HeaderCell(e.ColumnIndex);
            }
        }

        private void OnViewColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            var header = HeaderCell(e.ColumnIndex);
            if (header != null && header.Enabled)
            {
                header.PerformClick();
            }
        }

        private void OnViewCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            var cell = DataCell(e.RowIndex, e.ColumnIndex);
            if (cell == null || CellFormatting == null)
            {
                return;
            }
            CellFormatting(this, new CellFormattingEventArgs(cell));
            if (cell.Font != null)
            {
                e.CellStyle.Font = cell.Font;
            }
            if (!cell.ForeColor.IsEmpty)
            {
                e.CellStyle.ForeColor = cell.ForeColor;
            }
            var key = Tuple.Create(cell.RowInfo, e.ColumnIndex);
            if (cell.Enabled)
            {
                disabledCells.Remove(key);
            }
            else
            {
                disabledCells.Add(key);
                e.CellStyle.ForeColor = SystemColors.GrayText;
            }
        }

        private void OnViewCurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (view.IsCurrentCellDirty)
            {
                OnEdited(view.CurrentCell);
            }
        }

        private void OnViewCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Mono's check-box cell takes a click into its edited value without marking the cell dirty.
            var current = view.CurrentCell;
            if (current is DataGridViewCheckBoxCell && view.IsCurrentCellInEditMode && !view.IsCurrentCellDirty && !Equals(current.EditedFormattedValue, current.Value))
            {
                OnEdited(current);
            }
        }

        private void OnEdited(DataGridViewCell current)
        {
            var cell = current == null ? null : DataCell(current.RowIndex, current.ColumnIndex);
            if (cell == null)
            {
                return;
            }
            // Only check-box cells get an editor as the sender here; any other cell sends the grid
            // itself. Telerik sends the active editor for every cell type.
            object editor = current is DataGridViewCheckBoxCell ? new RadCheckBoxEditor(cell) : (object)this;
            var args = new ValueChangingEventArgs(current.EditedFormattedValue, cell.Value);
            // A disabled cell takes no new value.
            args.Cancel = !cell.Enabled;
            ValueChanging?.Invoke(editor, args);
            if (args.Cancel)
            {
                view.CancelEdit();
            }
            else
            {
                view.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void OnViewCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            var row = RowAt(e.RowIndex);
            if (row != null && e.ColumnIndex >= 0)
            {
                row.SetValue(e.ColumnIndex, view.Rows[e.RowIndex].Cells[e.ColumnIndex].Value, false);
            }
        }

        private void OnViewCellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            var cell = DataCell(e.RowIndex, e.ColumnIndex);
            if (cell == null || ToolTipTextNeeded == null)
            {
                return;
            }
            var args = new ToolTipTextNeededEventArgs(e.ToolTipText);
            ToolTipTextNeeded(cell, args);
            e.ToolTipText = args.ToolTipText;
        }

        private static DataGridViewContentAlignment Alignment(ContentAlignment alignment)
        {
            return (DataGridViewContentAlignment)(int)alignment;
        }
    }
}
