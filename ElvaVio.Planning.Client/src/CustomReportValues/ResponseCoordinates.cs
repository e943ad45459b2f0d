using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    /// <summary>
    /// A list of coordinates, such as the filter coordinates of a <see cref="ResponseReport"/>.
    /// </summary>
    public sealed class ResponseCoordinates
    {
        [XmlElement("coord")]
        public Collection<Coordinate> Coordinates { get; private set; } = new Collection<Coordinate>();
    }
}
