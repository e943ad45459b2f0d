using System;
using System.Linq;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	/// <summary>
	/// Extension methods for Sheet class.
	/// </summary>
	public static class SheetExtensions
	{
		/// <summary>
		/// Gets the report sheet definition from the Sheet. If not present, adds it.
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <returns>The report sheet definition.</returns>
		public static ReportSheetDefinition GetOrCreateReportSheetDefinition(this Sheet sheet)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			ReportSheetDefinition result = sheet.GetDefinition<ReportSheetDefinition>();

			// Creating and attaching here means a later GetDefinition on the same sheet finds this
			// instance.
			if (result == null)
			{
				result = new ReportSheetDefinition();
				sheet.AddDefinition(result);
			}

			return result;
		}

		/// <summary>
		/// Gets the report criteria from the sheet. If not present, adds it.
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <param name="location">The location.</param>
		/// <returns>The report criteria.</returns>
		public static ReportCriteria GetOrCreateReportCriteria(this Sheet sheet, Location location)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			ReportSheetDefinition reportSheetDefinition = sheet.GetOrCreateReportSheetDefinition();
			ReportPart reportPart = reportSheetDefinition.GetPart(location);

			ReportCriteria result = null;

			if (reportPart != null)
			{
				// If a part exists with other content, this returns null rather than replacing it;
				// only a missing part gets a new criteria.
				result = reportPart.Content as ReportCriteria;
			}
			else
			{
				result = new ReportCriteria();
				reportSheetDefinition.AddPart(location, result);
			}

			return result;
		}

		/// <summary>
		/// Gets the report part from the sheet. If not present, adds it.
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <param name="location">The location.</param>
		/// <returns>The report part.</returns>
		public static ReportPart GetOrCreateReportPart(this Sheet sheet, Location location)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			ReportSheetDefinition reportSheetDefinition = sheet.GetOrCreateReportSheetDefinition();

			// GetPart is tried first so an existing part is returned unchanged before the create
			// path is used.
			return reportSheetDefinition.GetPart(location)
				   ?? reportSheetDefinition.GetOrCreatePart(location);
		}

		/// <summary>
		/// Gets the worksheet's report part content at the specified location.
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <param name="location">The location.</param>
		/// <returns>The content.</returns>
		public static IReportPartContent GetReportPartContent(this Sheet sheet, Location location)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			ReportPart reportPart = sheet.GetReportPart(location);

			return reportPart?.Content;
		}

		/// <summary>
		/// Gets the worksheet's report part at the specified location.
		/// </summary>
		/// <param name="sheet">The sheet.</param>
		/// <param name="location">The location.</param>
		/// <returns>The part.</returns>
		public static ReportPart GetReportPart(this Sheet sheet, Location location)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			// Unlike the GetOrCreate methods, this never adds a definition, so reading a sheet has
			// no side effect and returns null when nothing is defined.
			ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
			return sheetDefinition?.GetPart(location);
		}
		
		/// <summary>
		/// Removes any locations that reference the given sheet from the location manager singleton.
		/// </summary>
		/// <param name="sheet">The sheet whose locations we are removing.</param>
		/// <param name="bookName">The name of the workbook containing the sheet.</param>
		public static void RemoveLocations(this Sheet sheet, string bookName)
		{
			if (sheet == null)
			{
				throw new ArgumentNullException(nameof(sheet));
			}

			if (string.IsNullOrEmpty(bookName))
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
			}

			var reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
			// A sheet without a report definition has no registered locations to remove.
			if (reportSheetDefinition == null)
			{
				return;
			}

			// A set keeps a location shared by a part and its suppressions from being passed
			// twice.
			var locationsToRemove = new System.Collections.Generic.HashSet<Location>();
			foreach (ReportPart reportPart in reportSheetDefinition.GetParts())
			{
				// Convert Location to ILocationInfo. Then, add the sheetKey from the sheet parameter to get a reference to what we call a fully specified ILocationInfo.
				Location GetLocation(Location location) => LocationManager.Instance.CreateLocation(LocationHelper.GetLocationInfo(bookName, sheet.Id, location.LocationInfo), false);

				locationsToRemove.Add(GetLocation(reportPart.Location));
				foreach (Location suppressedLocation in reportPart.Suppressions.SuppressionLocations)
				{
					locationsToRemove.Add(GetLocation(suppressedLocation));
				}
			}

			// The manager is called only when there is something to remove.
			if (locationsToRemove.Count > 0)
			{
				LocationManager.Instance.RemoveLocations(locationsToRemove);
			}
		}

		
	}
}
