using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    /// <summary>
    /// Represents a column within a <see cref="ResponseReport"/>; cells refer to it by its id.
    /// </summary>
    public sealed class Column
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Coordinates that place this column on the report's axes.
        /// </summary>
        [XmlArray("coords")]
        [XmlArrayItem("coord")]
        public Collection<Coordinate> Coordinates { get; private set; } = new Collection<Coordinate>();
    }
}
