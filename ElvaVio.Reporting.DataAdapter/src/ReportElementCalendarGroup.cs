using System;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A type group holding the periods of one calendar.
    /// </summary>
    public class ReportElementCalendarGroup : ReportElementTypeGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementCalendarGroup"/> class.
        /// </summary>
        /// <param name="typeIdentity">The identity of the calendar element type.</param>
        /// <param name="calendarId">The identity of the calendar.</param>
        /// <param name="name">The name of the group.</param>
        public ReportElementCalendarGroup(EntityIdentity typeIdentity, CalendarIdentity calendarId, string name)
            : base(typeIdentity, name)
        {
            this.CalendarId = calendarId ?? throw new ArgumentNullException(nameof(calendarId));
        }

        /// <summary>
        /// Gets the identity of the calendar.
        /// </summary>
        public CalendarIdentity CalendarId { get; }
    }
}
