namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// This enum contains the identifiers for the most important entities that are use in some of the API calls.
    /// </summary>
    public enum BuiltInEntityId
    {
        /// <summary>
        /// Special id value to indicate an empty place holder.
        /// </summary>
        None = 0,

        /// <summary>
        /// This entity has the same elements as the accounts dimension. The id is -1.
        /// </summary>
        Account = -1,

        /// <summary>
        /// This entity has the same elements as the levels dimension. The id is -2.
        /// </summary>
        Level = -2,

        /// <summary>
        /// This entity has the same elements as the time dimension. The id is -3.
        /// </summary>
        Time = -3,

        /// <summary>
        /// This entity has the same elements as the versions dimension. The id is -4.
        /// </summary>
        Version = -4,

        /// <summary>
        /// This entity has the same elements as the currencies dimension. The id is -5.
        /// </summary>
        Currency = -5
    }
}
