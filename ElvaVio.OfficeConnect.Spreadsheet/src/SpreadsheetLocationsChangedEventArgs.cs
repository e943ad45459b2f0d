/*
 * Carries the workbook name, an optional sheet name and a manual-trigger flag for a
 * LocationsChanged notification. Every constructor chains to the book-name one, so a null or empty
 * book name always throws. The constructors that take a sheet name also reject a null or empty
 * sheet.
 */
using ElvaVio.OfficeConnect.Locations;
using System;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
	public class SpreadsheetLocationsChangedEventArgs : LocationsChangedEventArgs
	{
		public string BookName { get; }

        public string SheetName { get; }

		public bool IsManuallyTriggered { get; }

		public SpreadsheetLocationsChangedEventArgs(string bookName)
		{
			if (string.IsNullOrEmpty(bookName))
			{
				throw new ArgumentException("Value can't be null or empty.", "bookName");
			}

			BookName = bookName;
		}

		public SpreadsheetLocationsChangedEventArgs(string bookName, string sheetName) : this(bookName)
		{
			if (string.IsNullOrEmpty(sheetName))
			{
				throw new ArgumentException("Value can't be null or empty.", "sheetName");
			}

			SheetName = sheetName;
		}

		/// <summary>
		/// With no sheet name given, SheetName stays null for handlers.
		/// </summary>
		public SpreadsheetLocationsChangedEventArgs(string bookName, bool isManuallytriggered) : this(bookName)
		{
			IsManuallyTriggered = isManuallytriggered;
		}

		public SpreadsheetLocationsChangedEventArgs(string bookName, string sheetName, bool isManuallytriggered) : this(bookName, sheetName)
		{
			IsManuallyTriggered = isManuallytriggered;
		}
	}
}
