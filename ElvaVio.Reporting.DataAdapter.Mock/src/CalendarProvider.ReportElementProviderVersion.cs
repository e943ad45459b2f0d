/*
 * Supplies a fixed set of calendar elements: calendar "cal1" holds five elements named "Day 1" to
 * "Day 5", and calendar "cal2" holds five named "Month 1" to "Month 5". Each element is identified
 * by its calendar id plus an element key. The provider opts out of caching by returning a null
 * cache key and declining every data instance. A session test connection yields no elements.
 * MockDataAdapter.GetCalendarsInternal reads these elements and groups them by calendar id.
 */
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    class CalendarProvider : ReportElementProvider<MockCalendarDescriptor>
    {
        public CalendarProvider(ICredential credential, ConnectionInfo connectionInfo, int apiCallOrder = 0)
            : base(credential, connectionInfo, apiCallOrder)
        { }

        protected override string CreateCacheKeyFromConnectionInfo()
        {
            // No cache key is produced; this goes together with CacheThisDataInstance returning
            // false for every instance.
            return null;
        }

        protected override bool CacheThisDataInstance(DataInstance dataInstance)
        {
            return false;
        }

        protected override void AddElementsInternal(DataInstance dataInstance, ReportElementResult result)
        {
            // On a session test connection the result is left empty, so GetCalendarsInternal then
            // builds a CalendarResult with no source calendars.
            if (this.IsSessionTestConnection)
            {
                return;
            }

            // No NextOrder is passed here, unlike in the level, dimension and account providers.
            AddElement(result, new ReportCalendarElement(new CalendarElementIdentity(new CalendarIdentity("cal1"), "a1"), MockCalendarDescriptor.Instance) { DisplayName = "Day 1" });
            AddElement(result, new ReportCalendarElement(new CalendarElementIdentity(new CalendarIdentity("cal1"), "a2"),MockCalendarDescriptor.Instance) { DisplayName = "Day 2" });
            AddElement(result, new ReportCalendarElement(new CalendarElementIdentity(new CalendarIdentity("cal1"), "a3"),MockCalendarDescriptor.Instance) { DisplayName = "Day 3" });
            AddElement(result, new ReportCalendarElement(new CalendarElementIdentity(new CalendarIdentity("cal1"), "a4"),MockCalendarDescriptor.Instance) { DisplayName = "Day 4" });
            AddElement(result, new ReportCalendarElement(new CalendarElementIdentity(new CalendarIdentity("cal1"), "a5"),MockCalendarDescriptor.Instance) { DisplayName = "Day 5" });

            // Keys a1 to a5 are reused from cal1, so these elements differ from the Day elements
            // only by their CalendarIdentity.
            AddElement(result, new ReportCalendarElement(new CalendarElementIdentity(new CalendarIdentity("cal2"), "a1"),MockCalendarDescriptor.Instance) { DisplayName = "Month 1" });
            AddElement(result, new ReportCalendarElement(new CalendarElementIdentity(new CalendarIdentity("cal2"), "a2"), MockCalendarDescriptor.Instance){ DisplayName = "Month 2" });
            AddElement(result, new ReportCalendarElement(new CalendarElementIdentity(new CalendarIdentity("cal2"), "a3"),MockCalendarDescriptor.Instance) { DisplayName = "Month 3" });
            AddElement(result, new ReportCalendarElement(new CalendarElementIdentity(new CalendarIdentity("cal2"), "a4"),MockCalendarDescriptor.Instance) { DisplayName = "Month 4" });
            AddElement(result, new ReportCalendarElement(new CalendarElementIdentity(new CalendarIdentity("cal2"), "a5"), MockCalendarDescriptor.Instance){ DisplayName = "Month 5" });
        }
    }
}
