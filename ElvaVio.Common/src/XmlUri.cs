using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Common
{
    /// <summary>
    /// A <see cref="System.Uri"/> that XmlSerializer writes and reads as the text of its element.
    /// </summary>
    [Serializable]
    public sealed class XmlUri : IXmlSerializable
    {
        public XmlUri()
        {
        }

        public XmlUri(Uri uri)
        {
            this.Uri = uri;
        }

        public Uri Uri { get; set; }

        public static implicit operator Uri(XmlUri xmlUri)
        {
            return xmlUri?.Uri;
        }

        public override string ToString()
        {
            return this.Uri?.ToString() ?? string.Empty;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// An empty element gives a null Uri; text that is no URI throws XmlFormatException.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            var text = reader.ReadElementContentAsString();
            if (string.IsNullOrWhiteSpace(text))
            {
                this.Uri = null;
                return;
            }

            Uri uri;
            if (!Uri.TryCreate(text.Trim(), UriKind.RelativeOrAbsolute, out uri))
                throw new XmlFormatException("XML content isn't a valid URI.");

            this.Uri = uri;
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (this.Uri != null)
                writer.WriteString(this.Uri.OriginalString);
        }
    }
}
