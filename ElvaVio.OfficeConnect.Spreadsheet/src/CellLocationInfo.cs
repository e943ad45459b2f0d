namespace ElvaVio.OfficeConnect.Spreadsheet
{
	using Common;
	using Locations;
	using System.Diagnostics;

	/// <summary>
	/// Identifies a cell on a spreadsheet by address; the base of <see cref="RowLocationInfo"/>
	/// (column 0) and <see cref="ColumnLocationInfo"/> (row 0).
	/// The <see cref="LocationInfo.Identity"/> is of type <see cref="SpreadsheetLocationInfoIdentity"/> with a <see cref="SpreadsheetLocationInfoIdentity.LocationType"/> of <see cref="LocationType.Cell"/>.
	/// </summary>
	[DebuggerDisplay("CellInfo:{CellAddress}")]
	public class CellLocationInfo : LocationInfo
	{
		public override LocationInfoIdentity Identity
		{
			get { return LocationInfo.CellLocationInfoIdentity; }
		}

		/// <summary>
		/// The category used by <see cref="LocationManager"/> to group locations.
		/// </summary>
		public override LocationCategory Category { get; }

		/// <summary>
		/// Gets the address of the cell, row (column 0) or column (row 0).
		/// </summary>
		public CellAddress CellAddress { get; }

		/// <summary>
		/// Gets the sheet; never null, <see cref="SheetInfo.Empty"/> when no sheet was given.
		/// </summary>
		public SheetLocationInfo SheetLocationInfo { get; }

		/// <summary>
		/// Gets the book; null when no book name was given.
		/// </summary>
		public BookLocationInfo BookLocationInfo { get; }

		public CellLocationInfo(CellAddress cellAddress)
			: this(cellAddress, SheetInfo.Empty, null, LocationInfo.DefaultLocationCategory)
		{
		}

		public CellLocationInfo(CellAddress cellAddress, SheetInfo sheetInfo)
			: this(cellAddress, sheetInfo, null, LocationInfo.DefaultLocationCategory)
		{
		}

		public CellLocationInfo(CellAddress cellAddress, SheetInfo sheetInfo, string bookName)
			: this(cellAddress, sheetInfo, bookName, LocationInfo.DefaultLocationCategory)
		{
		}

		public CellLocationInfo(CellAddress cellAddress, LocationCategory locationCategory)
			: this(cellAddress, SheetInfo.Empty, null, locationCategory)
		{
		}

		public CellLocationInfo(CellAddress cellAddress, SheetInfo sheetInfo, LocationCategory locationCategory)
			: this(cellAddress, sheetInfo, null, locationCategory)
		{
		}

		public CellLocationInfo(CellAddress cellAddress, SheetInfo sheetInfo, string bookName, LocationCategory locationCategory)
		{
			CellAddress = cellAddress;
			Category = locationCategory;
			if (bookName == null)
			{
				SheetLocationInfo = new SheetLocationInfo(sheetInfo);
			}
			else
			{
				SheetLocationInfo = new SheetLocationInfo(sheetInfo, bookName);
				BookLocationInfo = SheetLocationInfo.BookLocationInfo;
			}
		}
	}
}
