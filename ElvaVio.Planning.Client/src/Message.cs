/*
 * Reads and writes a single message element by hand: type, key and values attributes plus the
 * element's text.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

using ElvaVio.Common;

namespace ElvaVio.Planning.Client
{
    [XmlRoot("message")]
    public sealed class Message : IXmlSerializable
    {
        private const string RootElementName = "message";
        private const string MessageTypeAttributeName = "type";
        private const string KeyAttributeName = "key";
        private const string ValuesAttributeName = "values";

        public MessageType MessageType { get; set; }

        public string? Key { get; set; }

        public string? Values { get; set; }

        public string? Text { get; set; }

        public XmlSchema? GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            _ = reader ?? throw new ArgumentNullException(nameof(reader));

            // MoveToContent skips whitespace and declarations so that ReadFrom starts on the
            // element itself and then consumes it whole.
            reader.MoveToContent();
            var rootElement = XNode.ReadFrom(reader) as XElement;
            Key = rootElement?.Attribute(KeyAttributeName)?.Value;
            Values = rootElement?.Attribute(ValuesAttributeName)?.Value;
            // XElement.Value joins all text inside the element, including the text of any
            // children.
            Text = rootElement?.Value;
            // None is passed as the fallback type value.
            MessageType = rootElement.GetAttributeValue(MessageTypeAttributeName, MessageType.None);
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // A type of None, an empty key and empty values are all omitted, and the type name is
            // upper-cased with the current culture.
            if (MessageType != MessageType.None)
            {
                writer.WriteAttributeString(MessageTypeAttributeName, MessageType.ToString().ToUpper(System.Globalization.CultureInfo.CurrentCulture));
            }
            if (!string.IsNullOrEmpty(Key))
            {
                writer.WriteAttributeString(KeyAttributeName, Key);
            }
            if (!string.IsNullOrEmpty(Values))
            {
                writer.WriteAttributeString(ValuesAttributeName, Values);
            }
            // The text becomes the element content, after the attributes, which have to come
            // first.
            writer.WriteValue(Text);
        }
    }
}
