using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Writes a <see cref="Location"/> to the document XML and reads it back, in this form:
    /// <code>
    /// &lt;Location&gt;
    ///   &lt;id .../&gt;           (the identity of the location info, as written by its ToXml)
    ///   &lt;.../&gt;              (the location itself, as written by its WriteXml)
    /// &lt;/Location&gt;
    /// </code>
    /// The identity is read back and the empty location created through <see cref="LocationManager.Instance"/>.
    /// </summary>
    public class LocationSerializer : IXmlSerializable
    {
        public const string ElementName = "Location";

        private Location location;

        public LocationSerializer()
        {
        }

        public LocationSerializer(Location location)
        {
            this.location = location ?? throw new ArgumentNullException(nameof(location));
        }

        /// <summary>
        /// Gets a serializer for <paramref name="location"/>; null for a null location.
        /// </summary>
        public static LocationSerializer FromLocation(Location location)
        {
            return location == null ? null : new LocationSerializer(location);
        }

        public static explicit operator LocationSerializer(Location location)
        {
            return FromLocation(location);
        }

        /// <summary>
        /// Gets the location written or read; null before anything was read.
        /// </summary>
        public Location ToLocation()
        {
            return location;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the Location element the reader is on, and leaves the reader after it.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            reader.MoveToContent();
            var element = XNode.ReadFrom(reader) as XElement;
            if (element == null || element.Name.LocalName != ElementName)
            {
                throw new XmlException(FormattableString.Invariant($"A {ElementName} element was expected."));
            }

            var identityElement = element.Elements().FirstOrDefault();
            if (identityElement == null)
            {
                throw new XmlException("The location has no identity.");
            }

            var locationManager = LocationManager.Instance ?? throw new InvalidOperationException("No location manager is set.");
            var identity = locationManager.CreateIdentity(identityElement);
            var newLocation = locationManager.CreateEmptyLocation(identity);

            var locationElement = identityElement.ElementsAfterSelf().FirstOrDefault();
            if (locationElement != null)
            {
                using (var locationReader = locationElement.CreateReader())
                {
                    locationReader.MoveToContent();
                    newLocation.ReadXml(locationReader);
                }
            }

            location = newLocation;
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (location == null)
            {
                throw new InvalidOperationException("No location to write.");
            }

            writer.WriteStartElement(ElementName);
            location.LocationInfo.Identity.ToXml().WriteTo(writer);
            location.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
