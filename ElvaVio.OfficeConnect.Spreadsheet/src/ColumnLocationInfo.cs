namespace ElvaVio.OfficeConnect.Spreadsheet
{
	using Common;
	using Locations;
	using System.Diagnostics;

	/// <summary>
	/// Identifies a column on a spreadsheet by address.
	/// The <see cref="LocationInfo.Identity"/> is of type <see cref="SpreadsheetLocationInfoIdentity"/> with a <see cref="SpreadsheetLocationInfoIdentity.LocationType"/> of <see cref="LocationType.Column"/>.
	/// </summary>
	[DebuggerDisplay("ColumnInfo:{CellAddress.Column}")]
	public class ColumnLocationInfo : CellLocationInfo
	{
		/// <summary>
		/// Identifies this location info type.
		/// <note>Make sure to keep Office and Binary implementation consistent.</note>
		/// </summary>
		public override LocationInfoIdentity Identity
		{
			// The identity is a shared static instance, so identity comparisons such as those in
			// LocationHelper.IsRowOrColumn can match it by reference.
			get { return LocationInfo.ColumnLocationInfoIdentity; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ColumnLocationInfo"/> class.
		/// </summary>
		/// <param name="column">The column number.</param>
		public ColumnLocationInfo(int column)
			: base(new CellAddress(0, column))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ColumnLocationInfo"/> class.
		/// </summary>
		/// <param name="column">The column number.</param>
		/// <param name="sheetInfo">The sheet.</param>
		internal ColumnLocationInfo(int column, SheetInfo sheetInfo)
			: base(new CellAddress(0, column), sheetInfo)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ColumnLocationInfo"/> class.
		/// </summary>
		/// <param name="column">The column number.</param>
		/// <param name="sheetInfo">The sheet.</param>
		/// <param name="bookName">The book name.</param>
		public ColumnLocationInfo(int column, SheetInfo sheetInfo, string bookName)
			: base(new CellAddress(0, column), sheetInfo, bookName)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ColumnLocationInfo"/> class.
		/// </summary>
		/// <param name="column">The column number.</param>
		/// <param name="locationCategory">The category used by <see cref="LocationManager"/> to group locations.</param>
		public ColumnLocationInfo(int column, LocationCategory locationCategory)
			: base(new CellAddress(0, column), locationCategory)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ColumnLocationInfo" /> class.
		/// </summary>
		/// <param name="column">The column number.</param>
		/// <param name="sheetInfo">The sheet.</param>
		/// <param name="locationCategory">The category used by <see cref="LocationManager" /> to group locations.</param>
		internal ColumnLocationInfo(int column, SheetInfo sheetInfo, LocationCategory locationCategory)
			: base(new CellAddress(0, column), sheetInfo, locationCategory)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ColumnLocationInfo"/> class.
		/// </summary>
		/// <param name="column">The column number.</param>
		/// <param name="sheetInfo">The sheet.</param>
		/// <param name="bookName">The book name.</param>
		/// <param name="locationCategory">The category used by <see cref="LocationManager"/> to group locations.</param>
		public ColumnLocationInfo(int column, SheetInfo sheetInfo, string bookName, LocationCategory locationCategory)
			: base(new CellAddress(0, column), sheetInfo, bookName, locationCategory)
		{
		}
	}
}
