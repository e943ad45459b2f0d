namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Represents the rank for a <see cref="CalendarDuration"/> type.  The higher the rank the more
    /// fine grained the duration.
    /// </summary>
    /// <seealso cref="KnownCalendarDuration"/>
    /// <seealso cref="CalendarDuration"/>
    public enum CalendarDurationRank
    {
        /// <summary>
        /// The duration does not apply.
        /// </summary>
        None = 0,

        /// <summary>
        /// The duration represents a day.
        /// </summary>
        Day = 20,

        /// <summary>
        /// The duration represents a week.
        /// </summary>
        Week = 40,

        /// <summary>
        /// The duration represents a month or period.
        /// </summary>
        Month = 60,

        /// <summary>
        /// The duration represents a quarter.
        /// </summary>
        Quarter = 80,

        /// <summary>
        /// The duration represents a year.
        /// </summary>
        Year = 100,
    }
}
