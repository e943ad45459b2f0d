using System;

using ElvaVio.Common.Office.Excel;

using Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
	/// <summary>
	/// Extension methods for <see cref="_Worksheet"/> class
	/// </summary>
	public static class ExcelExtensionMethods
	{
		/// <summary>
		/// The hidden custom property that marks a sheet as a reporting sheet. Renaming it stops
		/// existing workbooks from being recognised.
		/// </summary>
		private const string ReportingSheetKeyPropertyName = "AdaptiveReportingSheetKey";

		/// <summary>
		/// Gets the reporting sheet key for the worksheet
		/// </summary>
		/// <param name="worksheet">Worksheet to get the key for</param>
		/// <returns>Sheet key if worksheet will REPORTS sheet(has required key), or null if not</returns>
		public static Guid? GetReportingSheetKey(this _Worksheet worksheet)
		{
			if (worksheet == null)
			{
				throw new ArgumentNullException(nameof(worksheet));
			}

			// A missing property, or a value that is not a valid GUID, both yield null, so a sheet
			// with a damaged key is treated as not being a reporting sheet.
			var sheetKeyProp = worksheet.GetCustomProperty(ReportingSheetKeyPropertyName);
			if (sheetKeyProp != null)
			{
				if (Guid.TryParse(sheetKeyProp.Value, out Guid guid))
				{
					return guid;
				}
			}

			return null;
		}

		/// <summary>
		/// Sets reporting sheet key to the worksheet
		/// </summary>
		/// <param name="worksheet">Worksheet to set key to</param>
		/// <param name="sheetKey">Key to set</param>
		public static void SetReportingSheetKey(this _Worksheet worksheet, Guid sheetKey)
		{
			if (worksheet == null)
			{
				throw new ArgumentNullException(nameof(worksheet));
			}

			// The key is stored as a string, and GetReportingSheetKey parses it back with
			// Guid.TryParse.
			worksheet.SetCustomProperty(ReportingSheetKeyPropertyName, sheetKey.ToString());
		}
	}
}
