namespace ElvaVio.Planning.Client
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    /// <summary>
    /// The collection of Messages included in a response block.
    /// </summary>
    public class MessageCollection : Collection<Message>, IXmlSerializable, IEnumerable<Message>, IEnumerable
    {
        /// <summary>
        /// The messages set element name.
        /// </summary>
        private const string MessagesSetElementName = "messages";

        /// <summary>
        /// The message element name.
        /// </summary>
        private const string MessageElementName = "message";

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageCollection"/> class.
        /// </summary>
        public MessageCollection()
            : base()
        {
        }

        /// <summary>
        /// We don't actually use this XSD schema but the following method is required
        /// for the IXmlSerializable interface hence returning null.
        /// </summary>
        /// <seealso ref="http://msdn2.microsoft.com/en-us/library/system.xml.serialization.ixmlserializable.aspx"/>
        /// <returns>Null, since we don't actually use this.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The XmlReader passed by the framework</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Checked")]
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            reader.MoveToContent();
            // Reads the whole messages subtree into memory and leaves the reader after it. Each
            // message is then parsed from this in-memory copy.
            var messages = XNode.ReadFrom(reader) as XElement;
            XmlExtensions.AssertName(messages, MessagesSetElementName);
            // An element with a different name adds no messages, even if AssertName does not stop
            // the call.
            if (messages != null && messages.Name.LocalName.Equals(MessagesSetElementName, StringComparison.Ordinal))
            {
                foreach (var messageElement in messages.Elements(MessageElementName))
                {
                    var message = new Message();
                    // A separate reader per message keeps a malformed message from moving the
                    // shared reader's position.
                    message.ReadXml(messageElement.CreateReader());
                    this.Add(message);
                }
            }
        }

        /// <summary>
        /// Generates an XML fragment for this object
        /// </summary>
        /// <param name="writer">The XmlWriter passed by the framework</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Checked")]
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Only message elements are written. The element that contains them has to be opened
            // by the caller.
            foreach (var message in this)
            {
                writer.WriteStartElement(MessageElementName);
                message.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the messages.
        /// </summary>
        /// <returns>The enumerator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
