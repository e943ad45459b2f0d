namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Valid types for the Suppress Zero Rows programmatic interop
    /// </summary>
    public enum DrillDownSuppressionTypes
    {
        /// <summary>
        /// Allow all rows
        /// </summary>
        AllowAll,

        /// <summary>
        /// Suppress all rows
        /// </summary>
        SuppressAll,

        /// <summary>
        /// Suppress leaf-level rows
        /// </summary>
        SuppressLAL,

        /// <summary>
        /// Suppress transactions
        /// </summary>
        SuppressTransaction,

        /// <summary>
        /// Suppress leaf-level rows AND transactions
        /// </summary>
        SuppressLALAndTransaction,

        /// <summary>
        /// None is last, so the default value zero means AllowAll.
        /// </summary>
        None,
        MissingReferences
    }
}
