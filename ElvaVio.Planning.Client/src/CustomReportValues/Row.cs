/*
 * Holds one row of a response sheet: coordinates inside a coords wrapper with coord items, and
 * cells as repeated cell elements directly under the row.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    /// <summary>
    /// Represents a row within a <see cref="ResponseReport"/>.
    /// </summary>
    public sealed class Row
    {
        [XmlArray("coords")]
        [XmlArrayItem("coord")]
        public Collection<Coordinate> Coordinates { get; private set; }

        [XmlElement("cell")]
        public Collection<Cell> Cells { get; private set; }

        public Row()
        {
            Coordinates = new Collection<Coordinate>();
            Cells = new Collection<Cell>();
        }
    }
}
