namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Valid types for the significant column programmatic interop
    /// </summary>
    public enum SignificantDigits
    {
        /// <summary>
        /// Show all the significant numbers of digits.
        /// </summary>
        All = -1,

        /// <summary>
        /// Show only the whole numbers and drop the decimals.
        /// </summary>
        Zero,

        /// <summary>
        /// Show one decimal point after rounding
        /// </summary>
        One,

        /// <summary>
        /// Show two decimal points after rounding.
        /// </summary>
        Two,

        /// <summary>
        /// Show three decimal points after rounding.
        /// </summary>
        Three,

        /// <summary>
        /// Show four decimal points after rounding.
        /// </summary>
        Four
    }
}
