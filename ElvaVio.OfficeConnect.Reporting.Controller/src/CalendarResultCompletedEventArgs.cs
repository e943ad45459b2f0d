using ElvaVio.Reporting.DataAdapter;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{

    /// <summary>
    /// Provides data for the EventHandler for completion of calendar element resolution.
    /// </summary>
    public class CalendarResultCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the CalendarResult containing all the response data from the call to ResolveCalendarRelativeTimes.
        /// </summary>
        public CalendarResult CalendarResult { get; }

        /// <summary>
        /// Gets the instance of the resolved calendar, as requested when ElvaVioDataManager.ResolveCalendarRelativeTimes was called.
        /// </summary>
        public DataInstance Instance { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarResultCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="calendarResult">The resolution result.</param>
        /// <param name="instance">The dataInstance of the calendar.</param>
        public CalendarResultCompletedEventArgs(CalendarResult calendarResult, DataInstance instance)
        {
            // Both values are stored as given with no null check, so handlers should be ready for
            // either to be null.
            this.CalendarResult = calendarResult;
            // The instance lets a handler tell which calendar the result belongs to when several
            // resolutions are outstanding.
            this.Instance = instance;
        }
    }
}
