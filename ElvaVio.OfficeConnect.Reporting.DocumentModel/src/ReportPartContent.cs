using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Holds report settings: indicator of a report part (label or regular type report part) and its location.
    /// </summary>
    [Serializable]
    [XmlRootAttribute("reportDefinitionInfo")]
    public class ReportPartContent : IXmlSerializable, IDeepCloneable<ReportPartContent>
    {
        /// <summary>
        /// This must match the XmlRoot name, which is "reportDefinitionInfo".
        /// </summary>
        public static string ElementName { get { return "reportDefinitionInfo"; } }

        public ILocationInfo LocationInfo { get; private set; }

        public ReportCriteria Criteria { get; private set; }

        public ReportLabel Label { get; private set; }

        /// <summary>
        /// Criteria and Label are set independently. A content object can hold both, or neither
        /// when it is empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return Criteria == null && Label == null;
            }
        }

        public ReportPartContent()
        {
        }

        /// <summary>
        /// Builds a report part representing an empty report at passed location.
        /// </summary>
        /// <param name="location">Location of a part, non-null.</param>
        /// <exception cref="ArgumentNullException">If location is not specified.</exception>
        /// <remarks>Resulting setting is not complete must be further populated with criteria or label.</remarks>
        public ReportPartContent(ILocationInfo location)
        {
            this.LocationInfo = location ?? throw new ArgumentNullException("location");
        }

        /// <summary>
        /// Builds a report part representing a report at passed location
        /// </summary>
        /// <param name="location">Location of a part, non-null.</param>
        /// <param name="criteria">Report criteria.</param>
        /// <exception cref="ArgumentNullException">If location is not specified.</exception>
        public ReportPartContent(ILocationInfo location, ReportCriteria criteria) : this(location)
        {
            this.Criteria = criteria;
        }

        /// <summary>
        /// Builds a report part representing a label at passed location
        /// </summary>
        /// <param name="location">Location of a part, non-null.</param>
        /// <param name="label">Report label.</param>
        /// <exception cref="ArgumentNullException">If location is not specified.</exception>
        public ReportPartContent(ILocationInfo location, ReportLabel label) : this(location)
        {
            this.Label = label;
        }

        #region IXmlSerializable implementation

        /// <summary>
        /// Gets the description of the serialized XML.
        /// </summary>
        /// <returns>The description of the serialized XML. If an exception is thrown, null is returned.</returns>
        /// <remarks>This will always return null, the serialized file will never contain metadata.</remarks>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // This assumes the reader is on a non-empty reportDefinitionInfo element. An empty
            // element would make the loop consume following siblings.
            reader.ReadStartElement();
            reader.MoveToContent();

            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Skip();
                    continue;
                }

                switch (reader.LocalName)
                {
                    case "Location":
                        var locationSerializer = new LocationSerializer();
                        locationSerializer.ReadXml(reader);

                        var location = locationSerializer.ToLocation();
                        this.LocationInfo = location.LocationInfo;
                        break;

                    case "criteria":
                        var criteria = new ReportCriteria();
                        criteria.ReadXml(reader);
                        this.Criteria = criteria;
                        break;

                    case "label":
                        this.Label = ReportLabel.ReadFrom(reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            //The following execution will always be on the EndElement node for </reportDefinitionInfo>.
            reader.Read();
        }

        /// <summary>
        /// Serializes metadata at passed part position.
        /// </summary>
        /// <param name="writer">XML writer, to write metadata to.</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // A location is created from LocationInfo only so that it can be serialized. It passes
            // false and is not kept.
            var fakeLocation = LocationManager.Instance.CreateLocation(this.LocationInfo, false);
            var locationSerializer = LocationSerializer.FromLocation(fakeLocation);
            locationSerializer.WriteXml(writer);

            if (Criteria != null)
            {
                writer.WriteStartElement("criteria");
                Criteria.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (Label != null)
            {
                writer.WriteStartElement("label");
                Label.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion

        public ReportPartContent DeepClone()
        {
            // LocationInfo is shared rather than copied. The constructor throws if it is null, so
            // content read without a Location element cannot be cloned.
            var clone = new ReportPartContent(this.LocationInfo);
            clone.Criteria = this.Criteria?.DeepClone() as ReportCriteria;
            clone.Label = this.Label?.DeepClone() as ReportLabel;
            return clone;
        }
    }
}
