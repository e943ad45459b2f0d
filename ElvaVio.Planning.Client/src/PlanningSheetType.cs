using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Specifies the type of a planning sheet.
    /// </summary>
    public enum PlanningSheetType
    {
        /// <summary>
        /// A standard planning sheet. Values can be aggregated across all dimensions and attributes.
        /// </summary>
        Standard,

        /// <summary>
        /// A modeled planning sheet. Values cannot be aggregated across dimensions and attributes.
        /// </summary>
        Modeled,

        /// <summary>
        /// A cube planning sheet. Values can be aggregated across all dimensions and attributes.
        /// </summary>
        Cube
    }
}
