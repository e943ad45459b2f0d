namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// List of possible <see cref="CalendarDuration"/> types.
    /// </summary>
    public enum KnownCalendarDuration
    {
        /// <summary>
        /// The duration does not apply.
        /// </summary>
        None = 0,

        /// <summary>
        /// The duration represents a year.
        /// </summary>
        Year = 1,

        /// <summary>
        /// The duration represents a quarter.
        /// </summary>
        Quarter = 2,

        /// <summary>
        /// The duration represents a period. In most calendars, this is equivalent to a month.
        /// </summary>
        Period = 3,

        /// <summary>
        /// The duration represents a month.
        /// </summary>
        Month = 4,

        /// <summary>
        /// The duration represents a week.
        /// </summary>
        Week = 5,

        /// <summary>
        /// The duration represents a day.
        /// </summary>
        Day = 6,

        /// <summary>
        /// The duration is custom. In most cases, a custom duration is equivalent to a day,
        /// but may be different than the calendar's standard day.
        /// </summary>
        Custom = 100, // Custom being greater than Day is NOT an error!
    }
}
