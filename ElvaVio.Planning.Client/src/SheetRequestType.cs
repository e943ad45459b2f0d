using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Specifies the type of data contained in a planning sheet.
    /// </summary>
    public enum SheetRequestType
        {
        /// <summary>
        /// The planning sheet contains data sheets.
        /// </summary>
        Sheets,

        /// <summary>
        /// The planning sheet contains only time sensitive assumptions.
        /// </summary>
        Assumptions
        }
}
