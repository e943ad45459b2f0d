/*
 * Base for every reply: a success flag and an optional messages element, with ReadHeader and
 * WriteHeader for derived classes that handle their XML by hand.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public abstract class Response
    {
        private const string MessagesArrayElementName = "messages";
        private const string SuccessAttributeName = "success";

        [XmlAttribute("success")]
        public bool Success { get; set; }

        [XmlElement("messages")]
        public MessageCollection? Messages { get; set; }

        /// <summary>
        /// Null and empty message lists are both left out, because a null Count compares as false.
        /// </summary>
        public bool ShouldSerializeMessages()
        {
            return Messages?.Count > 0;
        }

        /// <summary>
        /// This constructor leaves Messages null, unlike the parameterless one, which starts with
        /// an empty collection.
        /// </summary>
        protected Response(bool success)
        {
            Success = success;
        }

        protected Response()
        {
            Messages = new MessageCollection();
        }

        protected void ReadHeader(XmlReader reader)
        {
            _ = reader ?? throw new ArgumentNullException(nameof(reader));

            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                return;
            }

            // XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; other text throws.
            Success = XmlConvert.ToBoolean(reader.GetAttribute(SuccessAttributeName));
            _ = reader.Read();

            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName.Equals(MessagesArrayElementName, StringComparison.OrdinalIgnoreCase))
            {
                // A messages element right after the start tag, matched ignoring case, replaces
                // any existing collection.
                Messages = new MessageCollection();
                Messages.ReadXml(reader);
            }
        }

        protected void WriteHeader(XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteAttributeString(SuccessAttributeName, XmlConvert.ToString(Success));
            if (Messages?.Count > 0)
            {
                Messages.WriteXml(writer);
            }
        }
    }
}
