namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Ids of the data adapters (see <see cref="DataAdapterAttribute"/>) that callers test for.
    /// </summary>
    public enum DataAdapterType
    {
        /// <summary>
        /// The Planning data adapter.
        /// </summary>
        AdaptivePlanning = 2,
    }
}
