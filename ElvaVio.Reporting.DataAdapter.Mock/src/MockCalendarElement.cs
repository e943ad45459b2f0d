/*
 * Calendar report element whose label 1 resolves to its name; every other label id is answered by
 * the base calendar element.
 */
using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Represents a Mock Calendar.
    /// </summary>
    public class MockCalendarElement : ReportCalendarElement
    {
        public MockCalendarElement(CalendarElementIdentity id, string name, string description, DateTime startDate, DateTime endDate, CalendarDurationType durationType)
            : base(id, name, description, startDate, endDate, durationType)
        {
        }

        /// <inheritdoc />
        public override string GetLabelValue(int labelId)
        {
            switch (labelId)
            {
                case 1: return Name;
                // Label ids other than 1, including 2, get the base class's value.
                default: return base.GetLabelValue(labelId);
            }
        }
    }
}
