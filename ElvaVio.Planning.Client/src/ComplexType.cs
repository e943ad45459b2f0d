using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Represents the complex element type.
    /// </summary>
    public enum ComplexType
    {
        /// <summary>
        /// TimeElement uses Timespan for start and end ranges and PeriodToDate for as-of values.
        /// </summary>
        None,
        Timespan,
        PeriodToDate,

        /// <summary>
        /// The same as <see cref="PeriodToDate"/>.
        /// </summary>
        ToDate = PeriodToDate
    }
}
