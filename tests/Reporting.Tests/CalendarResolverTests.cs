/*
 * Resolves relative and date-part calendar identities against the Mock adapter's single calendar
 * for a report date of 15 March 2014, and round-trips a date-part identity through XML. Expected
 * ids come from the same calendar manager's GetElement, looked up by duration type and a day
 * inside the wanted period.
 */
using System;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using Xunit;

namespace Reporting.Tests
{
    public class CalendarResolverTests
    {
        [Fact]
        public void RelativeAndDatePartElementsResolveToThePeriodsOfTheReportDate()
        {
            var logOn = new MockLogOn(MockLogOn.MockAdapterId, MockLogOn.ValidUser);
            var instance = logOn.Service.GetInstances().Single();
            var calendars = logOn.Service.GetCalendarManager(instance);
            var calendarId = calendars.Calendars.Single().Id;
            var date = new DateTime(2014, 3, 15);
            ReportCalendarElement At(CalendarDurationType type, DateTime day) => calendars.GetElement(calendarId, type, day);

            // The month before the report date's month.
            var previousMonth = new RelativeCalendarElementIdentity(At(CalendarDurationType.Month, date), -1);
            // An offset of -1 from the month holding 15 March 2014 gives February 2014, looked up
            // by its first day.
            Assert.Equal(
                At(CalendarDurationType.Month, new DateTime(2014, 2, 1)).CalendarElementId,
                CalendarElementResolver.ResolveCalendarIdentities(calendars, new CalendarElementIdentity[] { previousMonth }, date).Single());

            // The second quarter of the year before the report date's year.
            var secondQuarter = new DatePartCalendarElementIdentity(2, false, At(CalendarDurationType.Quarter, date), CalendarDurationType.Year);
            var previousYear = new DatePartCalendarElementIdentity(-1, true, At(CalendarDurationType.Year, date), null);
            // Resolved together, quarter part 2 of the year and year offset -1 from 2014 yield a
            // single element: the second quarter of 2013, looked up by 1 May 2013.
            Assert.Equal(
                At(CalendarDurationType.Quarter, new DateTime(2013, 5, 1)).CalendarElementId,
                CalendarElementResolver.ResolveCalendarIdentities(calendars, new CalendarElementIdentity[] { secondQuarter, previousYear }, date).Single());

            // A period outside the calendar stays unresolved.
            var farFuture = new RelativeCalendarElementIdentity(At(CalendarDurationType.Month, date), 500);
            // An offset of 500 months lies beyond the calendar, so nothing is filtered in and the
            // identity comes back among the unknown relative identities.
            var unresolved = CalendarElementResolver.GetResolvedCalendarIdentitySet(calendars, new CalendarElementIdentity[] { farFuture }, date);
            Assert.Empty(unresolved.FilteredIdentities);
            Assert.Equal(new[] { farFuture }, unresolved.UnknownRelativeCalendarIdentities);
        }

        [Fact]
        public void DatePartWithoutParentDurationReadsBackEqualFromXml()
        {
            var logOn = new MockLogOn(MockLogOn.MockAdapterId, MockLogOn.ValidUser);
            var calendars = logOn.Service.GetCalendarManager(logOn.Service.GetInstances().Single());
            var year = calendars.GetElement(calendars.Calendars.Single().Id, CalendarDurationType.Year, new DateTime(2014, 3, 15));
            // Built from the year element's type, calendar id and year duration id with a null
            // parent duration; equality after ToXml and FromXml shows the null survives the round
            // trip.
            var identity = new DatePartCalendarElementIdentity(-1, true, year.Id.ElementType, year.CalendarId, CalendarDurationType.Year.Id, null);
            Assert.Equal(identity, DatePartCalendarElementIdentity.FromXml(identity.ToXml(), new ElementDeserializationContext(MockLogOn.MockAdapterId)));
        }
    }
}
