namespace ElvaVio.OfficeConnect.Spreadsheet
{
	using Locations;

	/// <summary>
	/// Information needed to create a location.
	/// </summary>
	/// <seealso cref="ILocationInfo" />
	public abstract class LocationInfo : ILocationInfo
	{
		/// <summary>
		/// Location info for a <see cref="CellLocation"/>.
		/// </summary>
		public static SpreadsheetLocationInfoIdentity CellLocationInfoIdentity { get; } = new SpreadsheetLocationInfoIdentity(LocationType.Cell);

		/// <summary>
		/// Location info for a <see cref="CellReferenceLocation"/>
		/// </summary>
		public static LocationInfoIdentity CellReferenceLocationInfoIdentity { get; } = new SpreadsheetLocationInfoIdentity(LocationType.CellReference);

		/// <summary>
		/// Location info for a <see cref="ColumnLocation"/>.
		/// </summary>
		public static SpreadsheetLocationInfoIdentity ColumnLocationInfoIdentity { get; } = new SpreadsheetLocationInfoIdentity(LocationType.Column);

		/// <summary>
		/// Location info for a <see cref="RowLocation"/>.
		/// </summary>
		public static SpreadsheetLocationInfoIdentity RowLocationInfoIdentity { get; } = new SpreadsheetLocationInfoIdentity(LocationType.Row);

		/// <summary>
		/// Location info for a <see cref="SheetLocation"/>.
		/// </summary>
		public static SpreadsheetLocationInfoIdentity SheetLocationInfoIdentity { get; } = new SpreadsheetLocationInfoIdentity(LocationType.Sheet);

		/// <summary>
		/// Location info for a <see cref="BookLocation"/>.
		/// </summary>
		public static SpreadsheetLocationInfoIdentity BookLocationInfoIdentity { get; } = new SpreadsheetLocationInfoIdentity(LocationType.Book);

		/// <summary>
		/// Gets the locations in the suppressions <see cref="LocationCategory"/>.
		/// This value is used to group these locations together.
		/// </summary>
		/// <value>
		/// The suppression category.
		/// </value>
		public static LocationCategory SuppressionCategory { get; } = new LocationCategory("OfficeConnectSuppressions");

		/// <summary>
		/// Gets the locations in the highlight <see cref="LocationCategory"/>.
		/// This value is used to group these locations together.
		/// </summary>
		/// <value>
		/// The highlight category.
		/// </value>
		public static LocationCategory HighlightCategory { get; } = new LocationCategory("OfficeConnectCellHighlights");

		/// <summary>
		/// This field is never assigned, so DefaultLocationCategory returns the default value of
		/// LocationCategory.
		/// </summary>
		private static readonly LocationCategory DefaultCategory;

		/// <summary>
		/// Gets the default <see cref="LocationCategory"/>.
		/// </summary>
		/// <value>
		/// The default location category.
		/// </value>
		public static LocationCategory DefaultLocationCategory
		{
			get { return DefaultCategory; }
		}

		/// <summary>
		/// Identifies the location represented by this instance.
		/// </summary>
		/// <value>
		/// The identity.
		/// </value>
		/// <remarks>
		/// <note>Make sure to keep Office and Binary implementation consistent.</note>
		/// </remarks>
		public abstract LocationInfoIdentity Identity { get; }

		/// <summary>
		/// Identifies the location this location is a reference to.
		/// This is the same as <see cref="Identity" /> for most implementations.
		/// When a reference location is in use (chart location, formula reference, etc.), this differs from <see cref="Identity"/>.
		/// </summary>
		public virtual LocationInfoIdentity TargetIdentity
		{
			get { return Identity; }
		}

		/// <summary>
		/// The category used by <see cref="LocationManager" /> to group locations.
		/// This value can be passed to <see cref="LocationManager.DataSource" />.Where.
		/// </summary>
		public virtual LocationCategory Category { get; }

		/// <summary>
		/// There are four cases to consider:
		/// 1. Book only (BookLocationInfo)
		/// 2. Book and sheet (SheetLocationInfo)
		/// 3. Book, sheet and cell (CellLocationInfo)
		/// 4. Book, sheet, cell and reference (CellReferenceLocationInfo)
		/// Cases 1-3 are all referenced directly (i.e. cell location infos are like [Book1]Sheet1!A1).
		/// Case 4 is the case of a CellLocationInfo that is being used to reference an object on a sheet (like a reference used for charting).
		/// Those are specific instances of CellReferenceLocations and are constructed by the idlib,
		/// typically as part of a particular object describing what the object references.
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer hash code.
		/// </returns>
		public override int GetHashCode()
		{
			// The hash depends only on the identity, so all infos of the same type share one hash
			// code. Equality has to be decided elsewhere.
			return Identity.GetHashCode();
		}
	}
}
