namespace ElvaVio.OfficeConnect.Reporting.Common
{
    public enum Rounding
    {
        /// <summary>
        /// No rounding: values are shown as they are.
        /// </summary>
        None = -1,
        /// <summary>
        /// Each value is a power of ten, so Thousands = 3 means 10^3 = 1000.
        /// </summary>
        Ones = 0,
        Hundreds = 2,
        Thousands = 3,
        TenThousands = 4,
        HundredThousands = 5,
        Millions = 6,
        TenMillions = 7,
        HundredMillions = 8,
        Billions = 9,

        /// <summary>
        /// Rounding to two significant digits; it is no power of ten.
        /// </summary>
        TwoSignificantDigits = 10,
    }
}
