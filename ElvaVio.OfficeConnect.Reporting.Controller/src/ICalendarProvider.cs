using System;

using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Looks up fiscal calendars and their period elements by identity, by date or by offset from a
    /// dated element.
    /// </summary>
    public interface ICalendarProvider
    {
        /// <summary>
        /// Gets a calendar by CalendarIdentity.
        /// </summary>
        /// <param name="calendarId"></param>
        /// <returns></returns>
        SourceCalendar GetCalendar(CalendarIdentity calendarId);

        /// <summary>
        /// Gets a calendar element Identity.
        /// </summary>
        /// <param name="identity"></param>
        /// <returns></returns>
        ReportCalendarElement GetElement(CalendarElementIdentity identity);

        /// <summary>
        /// Gets a calendar element Identity.
        /// </summary>
        /// <param name="identity"></param>
        /// <param name="referenceDate"> A date shown in the calendar element, although actual element may (depending on calendarDuration) have more dates in its range.</param>
        /// <returns></returns>
        ReportCalendarElement GetElement(CalendarElementIdentity identity, DateTime referenceDate);

        /// <summary>
        /// Gets a calendar element by its start date.
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="durationType"></param>
        /// <param name="referenceDate"></param>
        /// <returns></returns>
        ReportCalendarElement GetElement(CalendarIdentity calendarId, CalendarDurationType durationType, DateTime referenceDate);

        /// <summary>
        ///  Returns a calendar element that overlaps by *at least* 1 day with the given referenceDate or
        ///  return null if no such element exist.
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="durationType"></param>
        /// <param name="referenceDate"></param>
        /// <param name="offset">Specify an offset relative to the element with the referenceDate.</param>
        /// <returns></returns>
        ReportCalendarElement GetElement(CalendarIdentity calendarId, CalendarDurationType durationType, DateTime referenceDate, int offset);

        /// <summary>
        /// Counterpart of the start-date lookup, matching the element whose range ends on the given
        /// date.
        /// </summary>
        ReportCalendarElement GetElementByEndDate(CalendarIdentity calendarId, CalendarDurationType durationType, DateTime endDate);

        /// <summary>
        /// Gets a display text for the item relative to the current date.
        /// </summary>
        /// <param name="identity"></param>
        /// <returns></returns>
        string GetDisplayText(ReportingCalendarElementIdentity identity);

        /// <summary>
        /// Gets a valid calendar element Identity for the given date in terms of the element's calendar.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="relativeDate"></param>
        /// <returns></returns>
        CalendarElementIdentity GetRelativeElementIdentity(ReportCalendarElement element, DateTime relativeDate);

        /// <summary>
        /// Determines if an element with the specified date exists in the calendar.
        /// </summary>
        /// <param name="dateToValidate"></param>
        /// <returns></returns>
        DateTime GetValidReportDate(DateTime dateToValidate);

        /// <summary>
        /// Returns null if no matches.
        /// </summary>
        /// <param name="id">String id for calendar and/or element.</param>
        /// <returns></returns>
        CalendarDurationType GetDurationType(string id);
    }
}
