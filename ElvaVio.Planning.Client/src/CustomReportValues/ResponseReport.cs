/*
 * Holds one data sheet of a report response as XmlSerializer reads it: an optional filters
 * element, then cols and rows wrapper elements whose col and row children fill the collections
 * made in the constructor.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    /// <summary>
    /// Represents a data sheet within a <see cref="ReportResponse"/>.
    /// </summary>
    public sealed class ResponseReport
    {
        [XmlElement("filters")]
        public ResponseCoordinates Filters { get; set; }

        [XmlArray("cols")]
        [XmlArrayItem("col")]
        public Collection<Column> Columns { get; private set; }

        [XmlArray("rows")]
        [XmlArrayItem("row")]
        public Collection<Row> Rows { get; private set; }

        public ResponseReport()
        {
            Columns = new Collection<Column>();
            Rows = new Collection<Row>();
        }
    }
}
