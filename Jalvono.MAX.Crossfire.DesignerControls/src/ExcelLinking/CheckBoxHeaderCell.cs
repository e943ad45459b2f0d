using System;
using Telerik.WinControls.UI;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
	/// <summary>
	/// Header cell of the link manager's check-box column: a click checks every row, or clears them all when all
	/// are already checked.
	/// </summary>
	public class CheckBoxHeaderCell : GridHeaderCellElement
	{
		public CheckBoxHeaderCell(GridViewColumn column, GridRowElement row) : base(column, row)
		{
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			GridViewRowCollection rows = ColumnInfo.OwnerTemplate.Rows;
			bool allChecked = true;
			foreach (GridViewRowInfo row in rows)
			{
				allChecked &= row.Cells[ColumnIndex].Value is bool && (bool)row.Cells[ColumnIndex].Value;
			}
			foreach (GridViewRowInfo row in rows)
			{
				row.Cells[ColumnIndex].Value = !allChecked;
			}
		}
	}
}
