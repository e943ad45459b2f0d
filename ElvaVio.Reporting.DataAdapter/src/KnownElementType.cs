namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// List of known element types specified by the Data Adapter.
    /// </summary>
    public enum KnownElementType
    {
        /// <summary>
        /// Value represents either no type or an unknown type that none of the members
        /// in this enumerable type represent.
        /// </summary>
        None,

        /// <summary>
        /// Identifies the calendar type.
        /// </summary>
        Calendar,

        /// <summary>
        /// Identifies the entity type.
        /// </summary>
        AmountContext,

        /// <summary>
        /// Identifies the time type of an adapter's own time elements.
        /// </summary>
        Time,

        /// <summary>
        /// Identifies a time span counted from a period, such as a number of elapsed periods.
        /// </summary>
        ElapsedTimePeriod,

        /// <summary>
        /// Identifies the scenario type, such as actuals or budget.
        /// </summary>
        Scenario,

        /// <summary>
        /// Identifies the timestamp type, the moment at which values are read.
        /// </summary>
        Timestamp,

        /// <summary>
        /// Identifies the reporting context type, such as QTD or YTD.
        /// </summary>
        Context,

        /// <summary>
        /// Identifies a type the adapter knows but that none of the other members represents.
        /// </summary>
        Other,

        /// <summary>
        /// Identifies a type the adapter doesn't know.
        /// </summary>
        Unknown,

        /// <summary>
        /// Identifies the currency type.
        /// </summary>
        Currency,

        /// <summary>
        /// Identifies the date type.
        /// </summary>
        Date,

        /// <summary>
        /// Identifies the duration type, such as the date parts of a calendar.
        /// </summary>
        Duration,

        /// <summary>
        /// Identifies a type of metadata elements, such as attributes.
        /// </summary>
        Metadata,

        /// <summary>
        /// Identifies the time dimension type.
        /// </summary>
        TimeDimension,

        /// <summary>
        /// Identifies the type of members of the time dimension.
        /// </summary>
        TimeMember,
    }
}
