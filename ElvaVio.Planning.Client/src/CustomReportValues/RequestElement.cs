using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    /// <summary>
    /// Base of the members of a <see cref="Tier"/>: a single <see cref="Element"/>, a
    /// <see cref="TimeElement"/> or a <see cref="Rollup"/>. The tier writes the member's start and
    /// end tags; the member writes its attributes and content.
    /// </summary>
    public abstract class RequestElement : IXmlSerializable
    {
        /// <summary>
        /// Gets a key for the current content: equal content gives an equal key, so a tier that
        /// combines another keeps one of two equal members.
        /// </summary>
        public abstract int ContentKey { get; }

        /// <summary>
        /// Throws a <see cref="ValidationException"/> when the member can't be sent.
        /// </summary>
        public abstract void Validate();

        public XmlSchema GetSchema()
        {
            return null;
        }

        public abstract void ReadXml(XmlReader reader);

        public abstract void WriteXml(XmlWriter writer);
    }
}
