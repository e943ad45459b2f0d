/*
 * A check box column whose header carries its own check box. Ticking the header writes the same
 * value into this column's cell on every row, then re-raises the change as HeaderCheckedChanged.
 * The column keeps its own copies of the checked flag and alignment and pushes them to the header
 * cell whenever they are set, so designer-set values reach the cell.
 */
namespace ElvaVio.OfficeConnect.Windows.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class DataGridViewCheckBoxHeaderColumn : DataGridViewCheckBoxColumn
    {
        private DataGridViewCheckBoxHeaderCell checkBoxHeaderCell;
        private HorizontalAlignment headerCheckBoxAlignment;
        private bool isChecked;

        public DataGridViewCheckBoxHeaderColumn()
        {
            // Setting the default header cell type first makes the HeaderCell getter create a
            // DataGridViewCheckBoxHeaderCell, which the cast below relies on.
            this.DefaultHeaderCellType = typeof(DataGridViewCheckBoxHeaderCell);
            this.checkBoxHeaderCell = this.HeaderCell as DataGridViewCheckBoxHeaderCell;

            if (this.checkBoxHeaderCell != null)
            {
                this.checkBoxHeaderCell.CheckedChanged += this.checkBoxHeaderCellCheckedChanged;
                this.checkBoxHeaderCell.CheckBoxAlignment = this.HeaderCheckBoxAlignment;
                this.checkBoxHeaderCell.IsCheckBoxChecked = this.CheckBoxChecked;
            }
        }

        public event EventHandler<CheckBoxCheckedChangedEventArgs> HeaderCheckedChanged;

        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Behavior")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Indicates whether the column header's check box is selected (checked) by default.")]
        public bool CheckBoxChecked
        {
            get { return this.isChecked; }
            set
            {
                this.isChecked = value;
                if (this.checkBoxHeaderCell != null)
                {
                    this.checkBoxHeaderCell.IsCheckBoxChecked = value;
                }
            }
        }

        [Browsable(true)]
        [Category("Appearance")]
        [DefaultValue(typeof(HorizontalAlignment), "Left")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Determines whether the check box is drawn on the left or right of the cell header text.")]
        public HorizontalAlignment HeaderCheckBoxAlignment
        {
            get { return this.headerCheckBoxAlignment; }
            set
            {
                this.headerCheckBoxAlignment = value;
                if (this.checkBoxHeaderCell != null)
                {
                    this.checkBoxHeaderCell.CheckBoxAlignment = value;
                }
            }
        }

        public void SetCheckBoxState(bool isChecked)
        {
            // Requires the column to be attached to a grid; every row's cell at this column's
            // index receives the value.
            foreach (DataGridViewRow row in this.DataGridView.Rows)
            {
                row.Cells[this.Index].Value = isChecked;
            }
        }

        public override object Clone()
        {
            DataGridViewCheckBoxHeaderColumn column = base.Clone() as DataGridViewCheckBoxHeaderColumn;
            if (column != null)
            {
                // The cached field may not be the copy's current HeaderCell, so its handler is
                // removed and the field is re-read, leaving the copy listening only to its own
                // header cell.
                if (column.checkBoxHeaderCell != null)
                {
                    column.checkBoxHeaderCell.CheckedChanged -= column.checkBoxHeaderCellCheckedChanged;
                }

                column.checkBoxHeaderCell = column.HeaderCell as DataGridViewCheckBoxHeaderCell;
                if (column.checkBoxHeaderCell != null)
                {
                    column.checkBoxHeaderCell.CheckedChanged += column.checkBoxHeaderCellCheckedChanged;
                }

                // Assigning through the properties pushes the checked state and alignment onto the
                // re-read header cell.
                column.CheckBoxChecked = this.CheckBoxChecked;
                column.HeaderCheckBoxAlignment = this.HeaderCheckBoxAlignment;
            }

            return column;
        }

        private void checkBoxHeaderCellCheckedChanged(object sender, CheckBoxCheckedChangedEventArgs eventArgs)
        {
            // Rows are updated before subscribers hear of the change, so handlers see the new cell
            // values.
            this.SetCheckBoxState(eventArgs.Checked);
            this.HeaderCheckedChanged?.Invoke(this, eventArgs);
        }
    }
}
