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
    }
}
