using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    /// <summary>
    /// One member of a response <see cref="Coordinate"/>: the requested element it stands for,
    /// written with the same attributes as in the request, so its <see cref="ContentKey"/> equals
    /// the key of the requested element (a rollup gives one coordinate element per member).
    /// </summary>
    public sealed class CoordinateElement : IXmlSerializable
    {
        public CoordinateElement()
            : this(new Element())
        {
        }

        public CoordinateElement(Element element)
        {
            Element = element ?? throw new ArgumentNullException(nameof(element));
        }

        /// <summary>
        /// The element as it was requested (a <see cref="TimeElement"/> for a computed time member).
        /// </summary>
        public Element Element { get; private set; }

        public string Id => Element.Id;

        public RollupMode RollupMode => Element.RollupMode;

        public int ContentKey => Element.ContentKey;

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            reader.MoveToContent();
            Element = reader.GetAttribute(TimeElement.ComplexTypeAttributeName) == null ? new Element() : new TimeElement();
            Element.ReadXml(reader);
        }

        public void WriteXml(XmlWriter writer)
        {
            Element.WriteXml(writer);
        }
    }
}
