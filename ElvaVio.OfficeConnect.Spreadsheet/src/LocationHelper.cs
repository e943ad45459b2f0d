namespace ElvaVio.OfficeConnect.Spreadsheet
{
	using Common;
	using Locations;
	using System;

	/// <summary>
	/// Helper methods for creating Office spreadsheet locations and location information.
	/// </summary>
	public static class LocationHelper
	{
		/// <summary>
		/// Gets a location based on the provided <see cref="ILocationInfo"/>.
		/// Creates the location and adds it to the queryable <see cref="LocationManager.DataSource"/>.
		/// </summary>
		/// <param name="bookName">Book containing the location.</param>
		/// <param name="sheetKey">Key identifying the sheet containing the location.</param>
		/// <param name="locationInfo">Identifies the location. It will be modified to match <paramref name="sheetKey"/> and <paramref name="bookName"/>.</param>
		/// <returns>The <see cref="Location"/> based on the provided criteria.</returns>
		/// <remarks>
		/// <note>This method will return an empty instance if <paramref name="locationInfo"/> is less than complete (i.e. constraints are not met).</note>
		/// </remarks>
		public static Location GetLocation(string bookName, Guid sheetKey, ILocationInfo locationInfo)
		{
			ILocationInfo sheetLocationInfo = GetLocationInfo(bookName, sheetKey, locationInfo);
			return LocationManager.Instance.GetLocation(sheetLocationInfo);
		}

		/// <summary>
		/// Gets a location based on the provided <paramref name="row"/> and <paramref name="column"/>.
		/// Creates the location and adds it to the queryable <see cref="LocationManager.DataSource"/>.
		/// </summary>
		/// <param name="bookName">Book containing the location.</param>
		/// <param name="sheetKey">Key identifying the sheet containing the location.</param>
		/// <param name="row">The row.</param>
		/// <param name="column">The column.</param>
		/// <returns>The <see cref="Location"/> based on the provided criteria.</returns>
		public static Location GetLocation(string bookName, Guid sheetKey, int row, int column)
		{
			return GetLocation(bookName, sheetKey, new CellAddress(row, column));
		}

		/// <summary>
		/// Gets a location based on the provided <see cref="CellAddress"/>.
		/// Creates the location and adds it to the queryable <see cref="LocationManager.DataSource"/>.
		/// </summary>
		/// <param name="bookName">Book containing the location.</param>
		/// <param name="sheetKey">Key identifying the sheet containing the location.</param>
		/// <param name="cellAddress">The cell address. It will be modified to match <paramref name="sheetKey"/> and <paramref name="bookName"/>.</param>
		/// <returns>The <see cref="Location"/> based on the provided criteria.</returns>
		public static Location GetLocation(string bookName, Guid sheetKey, CellAddress cellAddress)
		{
			return GetLocation(bookName, new SheetInfo(sheetKey), cellAddress);
		}

		// This method is for unit test purposes only.
		public static Location CreateLocation(string bookName, SheetInfo sheetInfo, CellAddress cellAddress)
		{
			return CreateLocation(GetLocationInfo(bookName, sheetInfo, cellAddress));
		}

		// This method is for unit test purposes only.
		public static Location CreateLocation(ILocationInfo locationInfo)
		{
			return LocationManager.Instance.CreateLocation(locationInfo);
		}

		// This method is for unit test purposes only.
		public static Location CreateLocation(ILocationInfo locationInfo, bool addToDataSource)
		{
			return LocationManager.Instance.CreateLocation(locationInfo, addToDataSource);
		}

		private static Location GetLocation(string bookName, SheetInfo sheetInfo, CellAddress cellAddress)
		{
			// An empty address names the book or the sheet itself, which no data source holds: that
			// location is made, not looked up.
			var locationInfo = GetLocationInfo(bookName, sheetInfo, cellAddress);
			return cellAddress == CellAddress.Empty
				? LocationManager.Instance.CreateLocation(locationInfo, false)
				: LocationManager.Instance.GetLocation(locationInfo);
		}

		/// <summary>
		/// Gets the <see cref="LocationInfo"/> for the provided criteria.
		/// </summary>
		/// <param name="bookName">Book containing the location.</param>
		/// <param name="sheetKey">Key identifying the sheet containing the location.</param>
		/// <param name="cellAddress">The cell address. It will be modified to match <paramref name="sheetKey"/> and <paramref name="bookName"/>.</param>
		/// <returns>The location info based on the provided criteria.</returns>
		/// <remarks>
		/// <note>This method will return an empty instance if <paramref name="cellAddress"/> is less than complete (i.e. constraints are not met).</note>
		/// </remarks>
		public static LocationInfo GetLocationInfo(string bookName, Guid sheetKey, CellAddress cellAddress)
		{
			return GetLocationInfo(bookName, new SheetInfo(sheetKey), cellAddress);
		}

		/// <summary>
		/// Gets the <see cref="LocationInfo"/> for the provided criteria.
		/// </summary>
		/// <param name="bookName">Book containing the location.</param>
		/// <param name="sheetInfo">Information about the sheet containing the location.</param>
		/// <param name="cellAddress">The cell address. It will be modified to match <paramref name="sheetInfo"/> and <paramref name="bookName"/>.</param>
		/// <returns>The location info based on the provided criteria.</returns>
		/// <remarks>
		/// <note>This method will return an empty instance if <paramref name="cellAddress"/> is less than complete (i.e. constraints are not met).</note>
		/// </remarks>
		public static LocationInfo GetLocationInfo(string bookName, SheetInfo sheetInfo, CellAddress cellAddress)
		{
			// An empty address means no cell, row or column was given, so the result falls back to
			// the sheet, or to the book when the sheet is empty as well.
			if (cellAddress == CellAddress.Empty)
			{
				return sheetInfo.IsEmpty ? new BookLocationInfo(bookName) : (LocationInfo)new SheetLocationInfo(sheetInfo, bookName);
			}

			// Any non-empty address is wrapped in a cell reference; the target is a row, column or
			// cell depending on which coordinates are zero.
			return new CellReferenceLocationInfo(GetTargetLocationInfo(bookName, sheetInfo, cellAddress));
		}

		/// <summary>
		/// Gets the <see cref="LocationInfo"/> for the provided criteria.
		/// </summary>
		/// <param name="bookName">Book containing the location.</param>
		/// <param name="sheetInfo">Information about the sheet containing the location.</param>
		/// <param name="cellAddress">The cell address. It will be modified to match <paramref name="sheetInfo"/> and <paramref name="bookName"/>.</param>
		/// <param name="category">The category.</param>
		/// <returns>The location info based on the provided criteria.</returns>
		/// <remarks>
		/// <note>This method will return an empty instance if <paramref name="cellAddress"/> is less than complete (i.e. constraints are not met).</note>
		/// </remarks>
		public static LocationInfo GetLocationInfo(string bookName, SheetInfo sheetInfo, CellAddress cellAddress, LocationCategory category)
		{
			if (cellAddress == CellAddress.Empty)
			{
				return sheetInfo.IsEmpty ? new BookLocationInfo(bookName) : (LocationInfo)new SheetLocationInfo(sheetInfo, bookName);
			}

			// Same rule as the overload without a category, except that the category is passed on
			// to the target info.
			return new CellReferenceLocationInfo(GetTargetLocationInfo(bookName, sheetInfo, cellAddress, category));
		}

		/// <summary>
		/// Gets the <see cref="CellLocationInfo"/> for the provided criteria.
		/// </summary>
		/// <param name="bookName">Book containing the location.</param>
		/// <param name="sheetInfo">Information about the sheet containing the location.</param>
		/// <param name="cellAddress">Location of the cell referenced by this <see cref="CellLocationInfo"/>.</param>
		/// <returns>The cell location info based on the provided criteria.</returns>
		public static CellLocationInfo GetTargetLocationInfo(string bookName, SheetInfo sheetInfo, CellAddress cellAddress)
		{
			// A zero coordinate means "whole": column only gives a column, both give a cell, and
			// row only gives a row. For example, (0, 3) is column 3 and (5, 3) is a cell.
			if (cellAddress.Column != 0)
			{
				return cellAddress.Row == 0 ? new ColumnLocationInfo(cellAddress.Column, sheetInfo, bookName)
					: new CellLocationInfo(cellAddress, sheetInfo, bookName);
			}

			// A zero column always lands here, so an address of (0, 0) also yields a row info with
			// row 0.
			return new RowLocationInfo(cellAddress.Row, sheetInfo, bookName);
		}

		/// <summary>
		/// Gets the <see cref="CellLocationInfo"/> for the provided criteria.
		/// </summary>
		/// <param name="bookName">Book containing the location.</param>
		/// <param name="sheetInfo">Information about the sheet containing the location.</param>
		/// <param name="cellAddress">Location of the cell referenced by this <see cref="CellLocationInfo"/>.</param>
		/// <param name="locationCategory">Category for this location identity instance.</param>
		/// <returns>The cell location info based on the provided criteria.</returns>
		public static CellLocationInfo GetTargetLocationInfo(string bookName, SheetInfo sheetInfo, CellAddress cellAddress, LocationCategory locationCategory)
		{
			// Same mapping as the overload without a category; the two must be kept in step.
			if (cellAddress.Column != 0)
			{
				return cellAddress.Row == 0 ? new ColumnLocationInfo(cellAddress.Column, sheetInfo, bookName, locationCategory)
					: new CellLocationInfo(cellAddress, sheetInfo, bookName, locationCategory);
			}

			return new RowLocationInfo(cellAddress.Row, sheetInfo, bookName, locationCategory);
		}

		/// <summary>
		/// Gets a <see cref="LocationInfo"/> based on the provided <see cref="ILocationInfo"/>.
		/// </summary>
		/// <param name="bookName">Book containing the location.</param>
		/// <param name="sheetKey">Key identifying the sheet containing the location.</param>
		/// <param name="locationInfo">Identifies the location being retrieved.</param>
		/// <returns>The <see cref="LocationInfo"/> based on the provided criteria.</returns>
		public static ILocationInfo GetLocationInfo(string bookName, Guid sheetKey, ILocationInfo locationInfo)
		{
			return GetLocationInfo(bookName, new SheetInfo(sheetKey), locationInfo);
		}

		/// <summary>
		/// Gets a <see cref="LocationInfo"/> based on the provided <paramref name="locationInfo"/>.
		/// </summary>
		/// <param name="bookName">Book containing the location.</param>
		/// <param name="sheetInfo">Information about the sheet containing the location.</param>
		/// <param name="locationInfo">Identifies the location being retrieved.</param>
		/// <returns>The <see cref="LocationInfo"/> based on the provided criteria.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="locationInfo"/> is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="locationInfo"/> is an unknown type.</exception>
		/// <remarks>
		/// <note>This method will return an empty instance if <paramref name="locationInfo"/> is less than complete (i.e. constraints are not met).</note>
		/// </remarks>
		public static ILocationInfo GetLocationInfo(string bookName, SheetInfo sheetInfo, ILocationInfo locationInfo)
		{
			if (locationInfo == null)
			{
				throw new ArgumentNullException("locationInfo");
			}

			var identity = locationInfo.Identity as SpreadsheetLocationInfoIdentity;
			if (identity == null)
			{
				throw new ArgumentException("Unknown location info.", "locationInfo");
			}

			// The address is read from the incoming info and then rebuilt against the given book
			// and sheet, so the result can point into a different sheet than the input.
			CellAddress cellAddress = GetCellAddress(locationInfo);

			switch (identity.LocationType)
			{
				case LocationType.Column:
				case LocationType.Row:
				case LocationType.Cell:
					return GetTargetLocationInfo(bookName, sheetInfo, cellAddress, locationInfo.Category);
				case LocationType.CellReference:
					var cellReferenceLocationInfo = locationInfo as CellReferenceLocationInfo;
					// The original reference key is kept so that the rebuilt reference stays tied
					// to the same entry.
					return new CellReferenceLocationInfo(cellReferenceLocationInfo.Key, GetTargetLocationInfo(bookName, sheetInfo, cellAddress, locationInfo.Category));
				case LocationType.Book:
				case LocationType.Sheet:
					// Book and sheet infos are returned unchanged and ignore the book name and
					// sheet passed in.
					return locationInfo;
				default:
					return null;
			}
		}

		/// <summary>
		/// Creates a new row location info.
		/// </summary>
		/// <param name="bookName">Book containing the location.</param>
		/// <param name="sheetInfo">Information about the sheet containing the location.</param>
		/// <param name="locationInfo">Identifies the location being retrieved.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">A parameter is null.</exception>
		/// <exception cref="ArgumentException">Location info identity that is null or of an unexpected type.</exception>
		public static ILocationInfo GetRowFromCell(string bookName, SheetInfo sheetInfo, ILocationInfo locationInfo)
		{
			return GetRowColumnFromCell(bookName, sheetInfo, locationInfo, false);
		}

		/// <summary>
		/// Creates a new column location info.
		/// </summary>
		/// <param name="bookName">Book containing the location.</param>
		/// <param name="sheetInfo">Information about the sheet containing the location.</param>
		/// <param name="locationInfo">Identifies the location being retrieved.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">A parameter is null.</exception>
		/// <exception cref="ArgumentException">Location info identity that is null or of an unexpected type.</exception>
		public static ILocationInfo GetColumnFromCell(string bookName, SheetInfo sheetInfo, ILocationInfo locationInfo)
		{
			return GetRowColumnFromCell(bookName, sheetInfo, locationInfo, true);
		}

		/// <summary>
		/// Gets a <see cref="LocationInfo"/> based on the provided <paramref name="locationInfoIdentity"/>.
		/// </summary>
		/// <param name="bookName">Book containing the location.</param>
		/// <param name="sheetInfo">Information about the sheet containing the location.</param>
		/// <param name="cellAddress">Location of the cell referenced by <paramref name="locationInfoIdentity"/>.</param>
		/// <param name="locationInfoIdentity">Identifies the type of location being retrieved.</param>
		/// <returns>The <see cref="LocationInfo"/> based on the provided criteria.</returns>
		/// <exception cref="ArgumentNullException">A parameter is null.</exception>
		/// <exception cref="ArgumentException">Location info identity that is null or of an unexpected type.</exception>
		public static ILocationInfo GetLocationInfo(string bookName, SheetInfo sheetInfo, CellAddress cellAddress, LocationInfoIdentity locationInfoIdentity)
		{
			if (locationInfoIdentity == null)
			{
				throw new ArgumentNullException("locationInfoIdentity");
			}

			var spreadsheetLocationInfoIdentity = locationInfoIdentity as SpreadsheetLocationInfoIdentity;
			if (spreadsheetLocationInfoIdentity == null)
			{
				throw new ArgumentException("Unknown location info identity.", "locationInfoIdentity");
			}

			switch (spreadsheetLocationInfoIdentity.LocationType)
			{
				case LocationType.Column:
				case LocationType.Row:
				case LocationType.Cell:
					// The identity picks only the family; the address alone decides whether a row,
					// column or cell is created.
					return GetTargetLocationInfo(bookName, sheetInfo, cellAddress);
				case LocationType.CellReference:
					return new CellReferenceLocationInfo(GetTargetLocationInfo(bookName, sheetInfo, cellAddress));
				case LocationType.Sheet:
					// The sheet info is built with the book name, as in the book case.
					return new SheetLocationInfo(sheetInfo, bookName);
				case LocationType.Book:
					return new BookLocationInfo(bookName);
				default:
					return null;
			}
		}

		/// <summary>
		/// Gets a <see cref="CellLocationInfo"/> based on the provided criteria.
		/// </summary>
		/// <param name="bookName">Book containing the location.</param>
		/// <param name="sheetInfo">Information about the sheet containing the location.</param>
		/// <param name="cellAddress">Location of the cell referenced by this <see cref="LocationInfo"/>.</param>
		/// <returns>The cell location info based on the provided criteria.</returns>
		public static CellLocationInfo GetCellLocationInfo(string bookName, SheetInfo sheetInfo, CellAddress cellAddress)
		{
			// Row 0 is tested first, so (0, 0) yields a column info here, while
			// GetTargetLocationInfo yields a row info for the same address.
			if (cellAddress.Row == 0)
			{
				return new ColumnLocationInfo(cellAddress.Column, sheetInfo, bookName);
			}

			return cellAddress.Column == 0 ? new RowLocationInfo(cellAddress.Row, sheetInfo, bookName)
				: new CellLocationInfo(cellAddress, sheetInfo, bookName);
		}

		/// <summary>
		/// Get the sheet information for the provided <paramref name="location"/>.
		/// </summary>
		/// <param name="location">The location containing the <see cref="SheetInfo"/>.</param>
		/// <returns>The sheet information.</returns>
		/// <exception cref="ArgumentNullException">A parameter is null.</exception>
		public static SheetInfo GetSheetInfo(Location location)
		{
			if (location == null)
			{
				throw new ArgumentNullException("location");
			}

			// If the location info is not a LocationInfo, the cast gives null and the overload
			// throws ArgumentNullException.
			return GetSheetInfo(location.LocationInfo as LocationInfo);
		}

		/// <summary>
		/// Get the sheet information for the provided <paramref name="locationInfo"/>.
		/// </summary>
		/// <param name="locationInfo">The informatino describing the sheet.</param>
		/// <returns>The sheet information.</returns>
		/// <exception cref="ArgumentNullException">A parameter is null.</exception>
		/// <exception cref="ArgumentException">Location info identity that is null or of an unexpected type.</exception>
		public static SheetInfo GetSheetInfo(ILocationInfo locationInfo)
		{
			if (locationInfo == null)
			{
				throw new ArgumentNullException("locationInfo");
			}

			var locationInfoIdentity = locationInfo.Identity as SpreadsheetLocationInfoIdentity;
			if (locationInfoIdentity == null)
			{
				throw new ArgumentException("Unknown location info.", "locationInfo");
			}

			switch (locationInfoIdentity.LocationType)
			{
				case LocationType.Column:
				case LocationType.Row:
				case LocationType.Cell:
					var cellLocationinfo = locationInfo as CellLocationInfo;
					// Incomplete infos fall back to SheetInfo.Empty instead of throwing.
					return cellLocationinfo?.SheetLocationInfo?.SheetInfo ?? SheetInfo.Empty;
				case LocationType.CellReference:
					var cellReferenceLocationInfo = locationInfo as CellReferenceLocationInfo;
					return cellReferenceLocationInfo?.CellLocationInfo?.SheetLocationInfo?.SheetInfo ?? SheetInfo.Empty;
				case LocationType.Sheet:
					var sheetLocationInfo = locationInfo as SheetLocationInfo;
					return sheetLocationInfo?.SheetInfo ?? SheetInfo.Empty;
				default:
					// A book location has no sheet, so it also returns SheetInfo.Empty.
					return SheetInfo.Empty;
			}
		}

		/// <summary>
		/// Gets the <see cref="CellAddress"/> for the given <paramref name="location"/>.
		/// </summary>
		/// <param name="location">Identifies the location being retrieved.</param>
		/// <returns>The <see cref="CellAddress"/> for <paramref name="location"/> if it is a cell, column, row; otherwise, <see cref="CellAddress.Empty"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="location"/> is null.</exception>
		/// <exception cref="ArgumentException">Location info identity that is null or of an unexpected type.</exception>
		public static CellAddress GetCellAddress(Location location)
		{
			if (location == null)
			{
				throw new ArgumentNullException("location");
			}

			// As with GetSheetInfo, a non-LocationInfo becomes null and makes the overload throw.
			return GetCellAddress(location.LocationInfo as LocationInfo);
		}

		/// <summary>
		/// Gets the <see cref="CellAddress"/> for the given <paramref name="locationInfo"/>.
		/// </summary>
		/// <param name="locationInfo">Identifies the location being retrieved.</param>
		/// <returns>The <see cref="CellAddress"/> for <paramref name="locationInfo"/> if it is a cell, column, row; otherwise, <see cref="CellAddress.Empty"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="locationInfo"/> is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="locationInfo"/> is an unknown type.</exception>
		public static CellAddress GetCellAddress(ILocationInfo locationInfo)
		{
			if (locationInfo == null)
			{
				throw new ArgumentNullException("locationInfo");
			}

			var identity = locationInfo.Identity as SpreadsheetLocationInfoIdentity;
			if (identity == null)
			{
				throw new ArgumentException("Unknown location info.", "locationInfo");
			}

			switch (identity.LocationType)
			{
				case LocationType.Column:
				case LocationType.Row:
				case LocationType.Cell:
					var cellLocationInfo = locationInfo as CellLocationInfo;
					// CellAddress.Empty is the fallback when the info is not of the type its
					// identity claims.
					return cellLocationInfo?.CellAddress ?? CellAddress.Empty;
				case LocationType.CellReference:
					var cellReferenceLocationInfo = locationInfo as CellReferenceLocationInfo;
					return cellReferenceLocationInfo?.CellLocationInfo?.CellAddress ?? CellAddress.Empty;
				default:
					return CellAddress.Empty;
			}
		}

		/// <summary>
		/// Gets the <see cref="LocationType"/> for the given <paramref name="location"/>.
		/// If the location is a <see cref="CellReferenceLocation"/>, returns the <see cref="LocationType"/> of the referenced location.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <returns>The <see cref="LocationType"/> of the given <paramref name="location"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="location"/> is null.</exception>
		public static LocationType GetCellType(Location location)
		{
			if (location == null)
			{
				throw new ArgumentNullException("location");
			}

			return GetCellType(location.LocationInfo);
		}

		/// <summary>
		/// Gets the <see cref="LocationType"/> for the given <paramref name="locationInfo"/>.
		/// If the location is a <see cref="CellReferenceLocationInfo" />, returns the <see cref="LocationType"/> of the referenced location.
		/// </summary>
		/// <param name="locationInfo">The location info.</param>
		/// <returns>The <see cref="LocationType"/> of the given <paramref name="locationInfo"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="locationInfo"/> is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="locationInfo"/> is an unknown type.</exception>
		public static LocationType GetCellType(ILocationInfo locationInfo)
		{
			if (locationInfo == null)
			{
				throw new ArgumentNullException("locationInfo");
			}

			var identity = locationInfo.Identity as SpreadsheetLocationInfoIdentity;
			if (identity == null)
			{
				throw new ArgumentException("Unknown location info.", "locationInfo");
			}

			switch (identity.LocationType)
			{
				case LocationType.Column:
				case LocationType.Row:
				case LocationType.Cell:
					return identity.LocationType;
				case LocationType.CellReference:
					var cellReferenceLocationInfo = locationInfo as CellReferenceLocationInfo;
					// This cast is not null-conditional, so a reference with a null target throws
					// NullReferenceException.
					var cellLocationInfoIdentity = cellReferenceLocationInfo.CellLocationInfo.Identity as SpreadsheetLocationInfoIdentity;
					return cellLocationInfoIdentity?.LocationType ?? LocationType.Unknown;
				default:
					return LocationType.Unknown;
			}
		}

		/// <summary>
		/// Gets the <see cref="LocationInfoIdentity"/> for the given <paramref name="location"/>.
		/// If the location is a <see cref="CellReferenceLocation"/>, returns the <see cref="LocationInfoIdentity"/> of the referenced location.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <returns>The <see cref="LocationInfoIdentity"/> of the given <paramref name="location"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="location"/> is null.</exception>
		public static LocationInfoIdentity GetTargetLocationInfoIdentity(Location location)
		{
			if (location == null)
			{
				throw new ArgumentNullException("location");
			}

			return GetTargetLocationInfoIdentity(location.LocationInfo);
		}

		/// <summary>
		/// Gets the <see cref="LocationInfoIdentity"/> for the given <paramref name="locationInfo"/>.
		/// If the location is a <see cref="CellReferenceLocationInfo" />, returns the <see cref="LocationInfoIdentity"/> of the referenced location.
		/// </summary>
		/// <param name="locationInfo">The location info.</param>
		/// <returns>The <see cref="LocationInfoIdentity"/> of the given <paramref name="locationInfo"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="locationInfo"/> is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="locationInfo"/> is an unknown type.</exception>
		public static LocationInfoIdentity GetTargetLocationInfoIdentity(ILocationInfo locationInfo)
		{
			if (locationInfo == null)
			{
				throw new ArgumentNullException("locationInfo");
			}

			var identity = locationInfo.Identity as SpreadsheetLocationInfoIdentity;
			if (identity == null)
			{
				throw new ArgumentException("Unknown location info.", "locationInfo");
			}

			switch (identity.LocationType)
			{
				case LocationType.Column:
				case LocationType.Row:
				case LocationType.Cell:
					return identity;
				case LocationType.CellReference:
					var cellReferenceLocationInfo = locationInfo as CellReferenceLocationInfo;
					// For a cell reference the identity of the target is returned, so callers see
					// a row, column or cell, never CellReference.
					return cellReferenceLocationInfo.CellLocationInfo.Identity as SpreadsheetLocationInfoIdentity;
				default:
					return null;
			}
		}

		/// <summary>
		/// Determines if <paramref name="locationInfo"/> represents a row, column, or cell (even a cell reference).
		/// </summary>
		/// <param name="locationInfo">The location info.</param>
		/// <returns>True if <paramref name="locationInfo"/> represents a row, column, or cell.</returns>
		public static bool IsRowColumnOrCell(ILocationInfo locationInfo)
		{
			LocationInfoIdentity identity = GetTargetLocationInfoIdentity(locationInfo);

			// The check compares references against the shared static identities.
			return identity == LocationInfo.RowLocationInfoIdentity
				|| identity == LocationInfo.ColumnLocationInfoIdentity
				|| identity == LocationInfo.CellLocationInfoIdentity;
		}

		/// <summary>
		/// Determines if <paramref name="locationInfo"/> represents a row or column (even a cell reference).
		/// </summary>
		/// <param name="locationInfo">The location info.</param>
		/// <returns>True if <paramref name="locationInfo"/> represents a row or column.</returns>
		public static bool IsRowOrColumn(ILocationInfo locationInfo)
		{
			LocationInfoIdentity identity = GetTargetLocationInfoIdentity(locationInfo);

			return identity == LocationInfo.RowLocationInfoIdentity || identity == LocationInfo.ColumnLocationInfoIdentity;
		}

		private static ILocationInfo GetRowColumnFromCell(string bookName, SheetInfo sheetInfo, ILocationInfo locationInfo, bool isColumn)
		{
			if (locationInfo == null)
			{
				throw new ArgumentNullException("locationInfo");
			}

			var identity = locationInfo.Identity as SpreadsheetLocationInfoIdentity;
			if (identity == null)
			{
				throw new ArgumentException("Unknown location info.", "locationInfo");
			}

			CellAddress cellAddress = GetCellAddress(locationInfo);
			// Both coordinates must be non-zero, so a row or column info is rejected even though
			// its identity passes the checks above.
			if (cellAddress.Row == 0 || cellAddress.Column == 0)
			{
				throw new ArgumentException("Location info must be for a cell.", "locationInfo");
			}

			// The other coordinate is set to zero, which makes GetTargetLocationInfo produce a
			// column or row info.
			CellAddress rowColumnCellAddress = isColumn ? new CellAddress(0, cellAddress.Column) : new CellAddress(cellAddress.Row, 0);

			switch (identity.LocationType)
			{
				case LocationType.Cell:
					return GetTargetLocationInfo(bookName, sheetInfo, rowColumnCellAddress, locationInfo.Category);
				case LocationType.CellReference:
					// The new reference does not keep the original reference key.
					return new CellReferenceLocationInfo(GetTargetLocationInfo(bookName, sheetInfo, rowColumnCellAddress, locationInfo.Category));
				default:
					throw new ArgumentException("Location info must be for a cell.", "locationInfo");
			}
		}
	}
}
