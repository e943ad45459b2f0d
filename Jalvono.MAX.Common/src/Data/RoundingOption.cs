namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Valid types for the significant column programmatic interop
    /// </summary>
    public enum RoundingOption
    {
        /// <summary>
        /// Value is rounded to the specified number of digits before being rolled up.
        /// </summary>
        BeforeRollingUp,

        /// <summary>
        /// Value is rounded to the specified number of digits after being rolled up.
        /// </summary>
        AfterRollingUp
    }
}
