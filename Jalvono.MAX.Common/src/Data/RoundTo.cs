namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Valid types for the significant column programmatic interop
    /// </summary>
    public enum RoundTo
    {
        /// <summary>
        /// Do not round.
        /// </summary>
        None = -1,

        /// <summary>
        /// Round value to 1's
        /// </summary>
        Ones,

        /// <summary>
        /// Round value to 10's
        /// </summary>
        Tens,

        /// <summary>
        /// Round value to 100's
        /// </summary>
        Hundreds,

        /// <summary>
        /// Round value to 1,000's
        /// </summary>
        Thousands,

        /// <summary>
        /// Round value to 10,000's
        /// </summary>
        TenThousands,

        /// <summary>
        /// Round value to 100,000's
        /// </summary>
        HundredThousands,

        /// <summary>
        /// Round value to 1,000,000's
        /// </summary>
        Millions,

        /// <summary>
        /// Round value to 10,000,000's
        /// </summary>
        TenMillions,

        /// <summary>
        /// Round value to 100,000,000's
        /// </summary>
        HundredMillions,

        /// <summary>
        /// Round value to 1,000,000,000's
        /// </summary>
        Billions
    }
}
