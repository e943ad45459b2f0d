using System;
using System.Globalization;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	/// <summary>
	/// Internal static class containing extension methods for CalendarManager.
	/// </summary>
	internal static class CalendarManagerExtensions
	{
		/// <summary>
		/// Checks that the <see cref="ElvaVio.OfficeConnect.DocumentModel.Document"/> has a valid report date and
		/// corrects that date if not.
		/// </summary>
		/// <param name="calendarManager">The <see cref="CalendarManager"/> used to validate the report date.</param>
		/// <param name="document">The <see cref="ElvaVio.OfficeConnect.DocumentModel.Document"/> to check and set a new report
		/// date on if the existing one is invalid.</param>
		/// <returns>A message describing the change, if any date was changed.</returns>
		public static string EnsureReportDateIsValid(this CalendarManager calendarManager,
			ElvaVio.OfficeConnect.DocumentModel.Document document)
		{
			if (document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}

			if (calendarManager == null)
			{
				throw new ArgumentNullException(nameof(calendarManager));
			}

			var documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
			if (documentDefinition == null)
			{
				// Report date is only relevant for the Report document type.
				return null;
			}

			// Re-assignment of invalid report dates.
			if (!calendarManager.IsValidDate(documentDefinition.ReportDate))
			{
				// The replacement comes from today's date, not from the old report date.
				var actualReportDate = calendarManager.GetValidReportDate(DateTime.Now.Date);
				// Compares the full date and time, so a date differing only by time of day is
				// still replaced.
				if (documentDefinition.ReportDate != actualReportDate.Date)
				{
					// Inform the user of the change.
					string message = null;
					// The message is built only when the calendar day changes; a time-only
					// correction returns null even though the date is updated.
					if (documentDefinition.ReportDate.Date != actualReportDate.Date)
					{
						message = string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidReportDateReplaced,
							documentDefinition.ReportDate.ToShortDateString(), actualReportDate.ToShortDateString());
					}

					// Assigned after the message is formatted so the message can still show the
					// old date.
					documentDefinition.ReportDate = actualReportDate;
					return message;
				}
			}

			return null;
		}
	}
}
