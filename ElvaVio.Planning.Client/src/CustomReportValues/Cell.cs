using System.ComponentModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    /// <summary>
    /// The value of a <see cref="Row"/> in one <see cref="Column"/>: &lt;cell col="…" value="…"/&gt;.
    /// </summary>
    public sealed class Cell
    {
        /// <summary>
        /// The id of the column the cell belongs to.
        /// </summary>
        [XmlAttribute("col")]
        public string Column { get; set; }

        [XmlAttribute("value")]
        public decimal Value { get; set; }

        /// <summary>
        /// Yes when the cell's combination of coordinates is not valid in the model.
        /// </summary>
        [XmlAttribute("invalid")]
        [DefaultValue(YesNo.None)]
        public YesNo Invalid { get; set; }
    }
}
