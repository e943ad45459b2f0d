using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	/// <summary>
	/// Provides extension methods for the ReportSheetDefinition class. 
	/// </summary>
	public static class ReportSheetDefinitionExtensions
	{
		/// <summary>
		/// For the given report sheet definition, returns the supplied locations that intersect with report parts.
		/// </summary>
		/// <param name="reportSheetDefinition">The report sheet definition.</param>
		/// <param name="locations">A list of locations.</param>
		/// <param name="bookName">The name of the workbook containing the sheet.</param>
		/// <param name="sheetKey">The unique key identifying a sheet instance.</param>
		/// <returns>Enumerable collection of intersecting locations.</returns>
		public static IEnumerable<ILocationInfo> GetIntersectingLocations(this ReportSheetDefinition reportSheetDefinition, IEnumerable<ILocationInfo> locations, string bookName, Guid sheetKey)
		{
			if (reportSheetDefinition == null)
			{
				throw new ArgumentNullException(nameof(reportSheetDefinition));
			}

			if (locations == null)
			{
				throw new ArgumentNullException(nameof(locations));
			}

			// The empty check runs only when enumeration starts, because this is an iterator; null
			// arguments are likewise only reported on first MoveNext, not at the call.
			if (!locations.Any())
			{
				yield break;
			}

			// Cache the report parts cell locations in the sheet, so the location is not repeatedly converted.
			List<(CellAddress Address, ILocationInfo Location)> cells = null;

			foreach (ILocationInfo location in locations)
			{
				// Always return the location being checked.
				// This is because we are a filter and a location should always get at least the original location back for the given location.
				yield return location;

				CellAddress address = location.GetCellAddress();

				// Only addresses with a zero row or zero column, i.e. a whole row or whole column,
				// are matched against parts; a specific cell or an empty address yields just
				// itself.
				if (address.IsEmpty || address.Row > 0 && address.Column > 0)
				{
					continue;
				}

				// Part cells are built lazily on the first whole row or column, so sheets without
				// such locations never convert part locations at all.
				if (cells is null)
				{
					cells = reportSheetDefinition
						.GetParts(LocationInfo.CellLocationInfoIdentity)
						.Select(p =>
						{
							CellAddress cellAddress = p.Location.GetCellAddress();
							var locationInfo = LocationHelper.GetLocationInfo(bookName, sheetKey, p.Location.LocationInfo);

							return (Address: cellAddress, Location: locationInfo);
						}).ToList();
				}

				// A part matches when it shares the row or the column, so a full row 5 returns
				// every part on row 5; a part can be returned once per matching input location.
				foreach ((CellAddress cellAddress, ILocationInfo locationInfo) in cells)
				{
					// The location intersects the report part so return.
					if (cellAddress.Row == address.Row || cellAddress.Column == address.Column)
					{
						yield return locationInfo;
					}
				}
			}
		}
	}
}
