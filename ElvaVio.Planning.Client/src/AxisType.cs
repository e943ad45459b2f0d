using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// X and Y must each appear once on a report, and Filter is optional. Their order also sets the
    /// axis slot index: X at 0, Y at 1, Filter at 2.
    /// </summary>
    public enum AxisType
    {
        /// <summary>
        /// Returns the element values from the X axis of a report.
        /// </summary>
        X,

        /// <summary>
        /// Returns the element values from the Y axis of a report.
        /// </summary>
        Y,

        /// <summary>
        /// Returns the element values that describe the other elements in the report.
        /// </summary>
        [XmlEnum("FILTER")]
        Filter
    };
}
