namespace ElvaVio.OfficeConnect.Spreadsheet
{
	using Common;
	using Locations;

	/// <summary>
	/// The <see cref="LocationHelper"/> look-ups as extension methods of locations and location infos.
	/// </summary>
	public static class LocationExtensions
	{
		/// <summary>
		/// Each overload forwards unchanged to LocationHelper, so null handling and results are
		/// exactly those of the helper.
		/// </summary>
		public static CellAddress GetCellAddress(this Location location) => LocationHelper.GetCellAddress(location);

		public static CellAddress GetCellAddress(this ILocationInfo locationInfo) => LocationHelper.GetCellAddress(locationInfo);

		public static SheetInfo GetSheetInfo(this Location location) => LocationHelper.GetSheetInfo(location);

		public static SheetInfo GetSheetInfo(this ILocationInfo locationInfo) => LocationHelper.GetSheetInfo(locationInfo);

		public static LocationType GetCellType(this Location location) => LocationHelper.GetCellType(location);

		public static LocationType GetCellType(this ILocationInfo locationInfo) => LocationHelper.GetCellType(locationInfo);

		/// <summary>
		/// The same look-up is offered for a location and for a bare location info.
		/// </summary>
		public static LocationInfoIdentity GetTargetLocationInfoIdentity(this Location location) => LocationHelper.GetTargetLocationInfoIdentity(location);

		public static LocationInfoIdentity GetTargetLocationInfoIdentity(this ILocationInfo locationInfo) => LocationHelper.GetTargetLocationInfoIdentity(locationInfo);
	}
}
