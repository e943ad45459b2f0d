// Stand-in for Telerik.WinControls.GridView (a paid library): the grid's data model. A template holds the
// columns and the rows; a row holds one value per column. Changes are handed to the owning RadGridView,
// which shows them in a WinForms DataGridView. Only the members the Crossfire designer controls call.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;

namespace Telerik.WinControls.UI
{
    public class TableViewDefinition
    {
    }

    public enum RadGridViewEnterKeyMode
    {
        None,
        EnterMovesToNextCell,
        EnterMovesToNextRow,
    }

    public enum GridViewAutoSizeColumnsMode
    {
        None,
        Fill,
    }

    public enum GridViewSelectionMode
    {
        FullRowSelect,
        CellSelect,
    }

    public abstract class GridViewColumn
    {
        private bool isVisible = true;
        private int width = 100;
        private bool readOnly;

        public string Name { get; set; }

        public string HeaderText { get; set; }

        /// <summary>The column's position in its template's Columns.</summary>
        public int Index { get; internal set; } = -1;

        public GridViewTemplate OwnerTemplate { get; internal set; }

        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; Changed(); }
        }

        public int Width
        {
            get { return width; }
            set { width = value; Changed(); }
        }

        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; Changed(); }
        }

        public int MinWidth { get; set; }

        public int MaxWidth { get; set; }

        public bool AllowFiltering { get; set; } = true;

        public bool AllowSort { get; set; } = true;

        public bool EnableExpressionEditor { get; set; }

        public bool StretchVertically { get; set; }

        public bool WrapText { get; set; }

        public ContentAlignment TextAlignment { get; set; } = ContentAlignment.MiddleLeft;

        protected void Changed()
        {
            OwnerTemplate?.Owner?.ColumnChanged(this);
        }
    }

    public class GridViewDataColumn : GridViewColumn
    {
    }

    public class GridViewTextBoxColumn : GridViewDataColumn
    {
    }

    public class GridViewCheckBoxColumn : GridViewDataColumn
    {
        /// <summary>Whether the header shows a check box that checks or clears the whole column.</summary>
        public bool EnableHeaderCheckBox { get; set; }
    }

    public class GridViewComboBoxColumn : GridViewDataColumn
    {
        private object dataSource;

        /// <summary>The list of values the drop-down offers.</summary>
        public object DataSource
        {
            get { return dataSource; }
            set { dataSource = value; Changed(); }
        }
    }

    public class GridViewColumnCollection : Collection<GridViewDataColumn>
    {
        private readonly GridViewTemplate template;

        internal GridViewColumnCollection(GridViewTemplate template)
        {
            this.template = template;
        }

        protected override void InsertItem(int index, GridViewDataColumn item)
        {
            // Inserting anywhere but at the end throws in this stub. Telerik's column collection
            // also accepts an insert at a given index.
            if (index != Count)
            {
                throw new NotSupportedException("Columns are added at the end.");
            }
            base.InsertItem(index, item);
            item.Index = index;
            item.OwnerTemplate = template;
            template.Owner?.ColumnAdded(item);
        }
    }

    public class GridViewCellInfo
    {
        private readonly GridViewRowInfo row;
        private readonly int columnIndex;

        internal GridViewCellInfo(GridViewRowInfo row, int columnIndex)
        {
            this.row = row;
            this.columnIndex = columnIndex;
        }

        public object Value
        {
            get { return row.GetValue(columnIndex); }
            set { row.SetValue(columnIndex, value, true); }
        }
    }

    public class GridViewCellInfoCollection
    {
        private readonly GridViewRowInfo row;

        internal GridViewCellInfoCollection(GridViewRowInfo row)
        {
            this.row = row;
        }

        public GridViewCellInfo this[int index]
        {
            get
            {
                if (index < 0 || index >= row.Template.Columns.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                return new GridViewCellInfo(row, index);
            }
        }
    }

    public class GridViewRowInfo
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        internal GridViewRowInfo(GridViewTemplate template, object[] values)
        {
            Template = template;
            for (int i = 0; i < values.Length; i++)
            {
                this.values[i] = values[i];
            }
            Cells = new GridViewCellInfoCollection(this);
        }

        internal GridViewTemplate Template { get; }

        public GridViewCellInfoCollection Cells { get; }

        /// <summary>The row's position in its template's Rows.</summary>
        public int Index => Template.Rows.IndexOf(this);

        /// <summary>Whether the row is the grid's current row; setting it moves the current row here.</summary>
        public bool IsCurrent
        {
            get { return Template.Owner?.CurrentRow == this; }
            set
            {
                if (value)
                {
                    Template.Owner?.MakeCurrent(this);
                }
            }
        }

        internal object GetValue(int columnIndex)
        {
            object value;
            return values.TryGetValue(columnIndex, out value) ? value : null;
        }

        internal void SetValue(int columnIndex, object value, bool updateView)
        {
            values[columnIndex] = value;
            if (updateView)
            {
                Template.Owner?.CellValueSet(this, columnIndex, value);
            }
        }
    }

    public class GridViewRowCollection : IEnumerable<GridViewRowInfo>
    {
        private readonly GridViewTemplate template;
        private readonly List<GridViewRowInfo> rows = new List<GridViewRowInfo>();

        internal GridViewRowCollection(GridViewTemplate template)
        {
            this.template = template;
        }

        public int Count => rows.Count;

        public GridViewRowInfo this[int index] => rows[index];

        /// <summary>Adds a row holding one value per column, in column order.</summary>
        public GridViewRowInfo Add(params object[] values)
        {
            var row = new GridViewRowInfo(template, values ?? new object[0]);
            rows.Add(row);
            template.Owner?.RowAdded(row);
            return row;
        }

        public void Clear()
        {
            rows.Clear();
            template.Owner?.RowsCleared();
        }

        public int IndexOf(GridViewRowInfo row) => rows.IndexOf(row);

        public IEnumerator<GridViewRowInfo> GetEnumerator() => rows.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The grid's columns, rows and options.</summary>
    public class GridViewTemplate : ISupportInitialize
    {
        private bool enableSorting;
        private bool enableAlternatingRowColor;
        private GridViewAutoSizeColumnsMode autoSizeColumnsMode;
        private GridViewSelectionMode selectionMode;

        internal GridViewTemplate(RadGridView owner)
        {
            Owner = owner;
            Columns = new GridViewColumnCollection(this);
            Rows = new GridViewRowCollection(this);
        }

        internal RadGridView Owner { get; }

        public GridViewColumnCollection Columns { get; }

        public GridViewRowCollection Rows { get; }

        public TableViewDefinition ViewDefinition { get; set; }

        /// <summary>
        /// AllowAddNewRow through EnableGrouping are only stored in this stub and change nothing
        /// shown. In Telerik they add the new-row line, the filter row, grouping and the matching
        /// menus and drag actions.
        /// </summary>
        public bool AllowAddNewRow { get; set; }

        public bool AllowCellContextMenu { get; set; }

        public bool AllowColumnChooser { get; set; }

        public bool AllowColumnHeaderContextMenu { get; set; }

        public bool AllowColumnReorder { get; set; }

        public bool AllowDeleteRow { get; set; }

        public bool AllowDragToGroup { get; set; }

        public bool AutoGenerateColumns { get; set; }

        public bool EnableFiltering { get; set; }

        public bool EnableGrouping { get; set; }

        public bool EnableSorting
        {
            get { return enableSorting; }
            set { enableSorting = value; Owner?.OptionsChanged(); }
        }

        public bool EnableAlternatingRowColor
        {
            get { return enableAlternatingRowColor; }
            set { enableAlternatingRowColor = value; Owner?.OptionsChanged(); }
        }

        public GridViewAutoSizeColumnsMode AutoSizeColumnsMode
        {
            get { return autoSizeColumnsMode; }
            set { autoSizeColumnsMode = value; Owner?.OptionsChanged(); }
        }

        public GridViewSelectionMode SelectionMode
        {
            get { return selectionMode; }
            set { selectionMode = value; Owner?.OptionsChanged(); }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
