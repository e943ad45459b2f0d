using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Encapsulates a <see cref="Identity"/> instance identifier.
    /// </summary>
    public class InstanceIdentity : IXmlSerializable
    {
        /// <summary>
        /// Gets or sets the <see cref="Identity"/>
        /// </summary>
        public Identity Identity { get; set; }

        /// <summary>
        /// Gets or sets the id of the adapter that produces the <see cref="Identity"/>
        /// </summary>
        public int AdapterId { get; private set; }

        // Don't change these!! They are what actually gets serialized.
        const string adapterIdAttributeName = "adapterId";

        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceIdentity"/> class.
        /// </summary>
        /// <param name="identity">The identity</param>
        /// <param name="adapterId">The adaptor id</param>
        public InstanceIdentity(Identity identity, int adapterId)
        {
            this.Identity = identity;
            this.AdapterId = adapterId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceIdentity"/> class.
        /// </summary>
        public InstanceIdentity()
        {
        }

        /// <summary>
        /// Returns <see langword="null"/>
        /// </summary>
        /// <returns>
        /// <see langword="null"/>
        /// </returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">
        /// The <see cref="T:System.Xml.XmlReader" /> stream from which the object is deserialized.
        /// </param>
        /// <exception cref="T:System.Xml.XmlException">
        /// The stream does not represent a legitimate <see cref="Identity"/> expression.
        /// </exception>
        /// <exception cref="XmlFormatException">
        /// The expected element is missing from the xml stream.
        /// </exception>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            XElement element = XNode.ReadFrom(reader) as XElement;
            if (element == null)
            {
                throw new XmlFormatException("Expected element wasn't found.");
            }


            int adapterId;
            // A missing or unparsable adapterId attribute falls back to
            // ConfigurationInfo.Instance.DataAdapterId.
            this.AdapterId = Int32.TryParse(element.Attribute(adapterIdAttributeName)?.Value, out adapterId) ? adapterId : ConfigurationInfo.Instance.DataAdapterId;
            // Only the first child element is used as the identity; any later children are
            // ignored.
            XElement firstElement = element.Elements().FirstOrDefault();
            // When there is no child element, Identity stays null, and a later WriteXml call would
            // then throw.
            if (firstElement != null)
            {
                Identity ident = DataAdapter.CreateIdentity(this.AdapterId, firstElement);
                this.Identity = ident;
            }
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">
        /// The <see cref="T:System.Xml.XmlWriter" /> stream to which the object is serialized.
        /// </param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The attribute name must match the one ReadXml looks for.
            writer.WriteAttributeString(adapterIdAttributeName, XmlConvert.ToString(this.AdapterId));

            // Throws a NullReferenceException when Identity is null.
            Identity.ToXml().WriteTo(writer);
        }
    }
}
