namespace ElvaVio.OfficeConnect.Spreadsheet
{
	using Locations;
	using System;

	/// <summary>
	/// Creates locations in the Office workbook.
	/// </summary>
	public static class LocationFactory
	{
		/// <summary>
		/// Create the location for the <paramref name="locationInfo"/>.
		/// </summary>
		/// <param name="locationInfo">This data is used to create the location.</param>
		/// <returns>The location representing <paramref name="locationInfo"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="locationInfo"/> is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="locationInfo"/> is an unknown type.</exception>
		public static Location Create(LocationInfo locationInfo)
		{
			if (locationInfo == null)
			{
				throw new ArgumentNullException("locationInfo");
			}

			// Only spreadsheet identities carry a LocationType, so any other identity cannot be
			// mapped to a location class.
			var identity = locationInfo.Identity as SpreadsheetLocationInfoIdentity;
			if (identity == null)
			{
				throw new ArgumentException("Unknown location info.", "locationInfo");
			}

			// Each cast uses "as", so an info whose identity disagrees with its runtime type
			// reaches the location constructor as null instead of throwing here.
			switch (identity.LocationType)
			{
				case LocationType.Book:
					return new BookLocation(locationInfo as BookLocationInfo);
				case LocationType.Sheet:
					return new SheetLocation(locationInfo as SheetLocationInfo);
				case LocationType.Column:
					return new ColumnLocation(locationInfo as ColumnLocationInfo);
				case LocationType.Row:
					return new RowLocation(locationInfo as RowLocationInfo);
				case LocationType.Cell:
					return new CellLocation(locationInfo as CellLocationInfo);
				case LocationType.CellReference:
					return new CellReferenceLocation(locationInfo as CellReferenceLocationInfo);
				default:
					// An unrecognised LocationType yields null rather than an exception, so
					// callers must check the result.
					return null;
			}
		}

		/// <summary>
		/// Create the location for <paramref name="identity"/>.
		/// </summary>
		/// <param name="identity">Identifies the <see cref="Location"/> to create. This identity is associated with <see cref="LocationInfo"/>, <see cref="Location"/>, and <see cref="SelectEventArgs.Identity" />.</param>
		/// <returns>The <see cref="Location"/> associated with <paramref name="identity"/>.</returns>
		/// <exception cref="ArgumentException"><paramref name="identity"/> is null or an unsupported value.</exception>
		public static Location Create(LocationInfoIdentity identity)
		{
			// A null identity also fails this cast, so null is reported as an ArgumentException,
			// not an ArgumentNullException.
			var spreadsheetIdentity = identity as SpreadsheetLocationInfoIdentity;

			if (spreadsheetIdentity == null)
			{
				throw new ArgumentException("Unknown location info.", "identity");
			}

			// The created location is empty; only its type is taken from the identity.
			return Create(spreadsheetIdentity.LocationType);
		}

		/// <summary>
		/// Create the location for <paramref name="locationType"/>.
		/// </summary>
		/// <param name="locationType">The type of <see cref="Location"/> to create.</param>
		/// <returns>The <see cref="Location"/> of type <paramref name="locationType"/>; null for an unsupported value.</returns>
		public static Location Create(LocationType locationType)
		{
			switch (locationType)
			{
				case LocationType.Book:
					return new BookLocation();
				case LocationType.Sheet:
					return new SheetLocation();
				case LocationType.Column:
					return new ColumnLocation();
				case LocationType.Row:
					return new RowLocation();
				case LocationType.Cell:
					return new CellLocation();
				case LocationType.CellReference:
					return new CellReferenceLocation();
				default:
					return null;
			}
		}
	}
}
