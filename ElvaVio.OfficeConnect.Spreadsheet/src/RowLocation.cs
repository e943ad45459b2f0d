namespace ElvaVio.OfficeConnect.Spreadsheet
{
	using Locations;
	using System.Diagnostics;

	/// <summary>
	/// Represents a <see cref="RowLocationInfo"/>.
	/// </summary>
	[DebuggerDisplay("Row:{CellAddress.Row}")]
	internal class RowLocation : CellLocation
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RowLocation"/> class.
		/// </summary>
		public RowLocation(RowLocationInfo rowLocationInfo) : base(rowLocationInfo)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RowLocation"/> class.
		/// </summary>
		public RowLocation()
		{
		}

		/// <summary>
		/// Creates a deep clone of <see cref="RowLocationInfo"/> from this instance.
		/// </summary>
		/// <returns>A deeply cloned copy of <see cref="RowLocationInfo"/> from this instance</returns>
		public override Location DeepClone()
		{
			var info = CellLocationInfo;
			return new RowLocation(new RowLocationInfo(CellAddress.Row, SheetLocation.SheetInfo, info?.BookLocationInfo?.BookName, info?.Category ?? Spreadsheet.LocationInfo.DefaultLocationCategory));
		}
	}
}
