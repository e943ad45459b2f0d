using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ElvaVio.Common
{
    /// <summary>
    /// Provides helpful extension methods for the XML-related types.
    /// </summary>
    public static class XmlExtensions
    {
        #region XElement

        /// <summary>
        /// Asserts the element has the specified name, throwing an exception if it isn't the case.
        /// </summary>
        /// <param name="element">The element to check.</param>
        /// <param name="name">The expected name of the element.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="element" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="name"/> is <see langword="null" /> or empty.
        /// </exception>
        /// <exception cref="XmlFormatException">
        /// <paramref name="element" /> doesn't have name specified by <paramref name="name" />
        /// parameter.
        /// </exception>
        public static void AssertName(this XElement element, string name)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException("Value can't be null or empty.", "name");
            // Only the local name is compared, so any namespace on the element is ignored. The
            // comparison is ordinal, so "Item" and "item" differ.
            if (String.CompareOrdinal(element.Name.LocalName, name) != 0)
            {
                throw new XmlFormatException(String.Format(CultureInfo.CurrentCulture,
                                                           "XML element name is incorrect. Expected name is '{0}', actual name is '{1}'.",
                                                           name, element.Name.LocalName));
            }
        }

        /// <summary>
        /// Retrieves a value of an XML attribute with specified name from an XML element.
        /// </summary>
        /// <typeparam name="T">The type of the value to retrieve.</typeparam>
        /// <param name="element">The XML element that contains the attribute.</param>
        /// <param name="name">The name of the attribute to retrieve a value of.</param>
        /// <returns>The resulting value.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="element" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="name"/> parameter is <see langword="null" /> or empty.
        /// </exception>
        /// <exception cref="XmlFormatException">
        /// <para>
        /// Attribute with name specified by <paramref name="name" /> parameter doesn't exist
        /// within <paramref name="element" /> XML element.
        /// </para>
        /// <para>
        /// - or -
        /// </para>
        /// <para>
        /// Attribute value doesn't match the required type.
        /// </para>
        /// <para>
        /// - or -
        /// </para>
        /// <para>
        /// Attribute value doesn't match the expected format.
        /// </para>
        /// </exception>
        public static T GetAttributeValue<T>(this XElement element, string name)
            where T : struct
        {
            if (element == null)
                throw new ArgumentNullException("element");
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException("Value can't be null or empty.", "name");

            // This overload throws XmlFormatException when the attribute is missing, unlike the
            // overload that takes a default value.
            var value = element.GetAttributeValue(name);

            // An attribute that is present but empty throws in GetValue instead of yielding
            // default(T).
            return GetValue<T>(value);
        }

        /// <summary>
        /// Retrieves a value of an XML attribute with specified name from an XML element.
        /// </summary>
        /// <typeparam name="T">The type of the value to retrieve.</typeparam>
        /// <param name="element">The XML element that contains the attribute.</param>
        /// <param name="name">The name of the attribute to retrieve a value of.</param>
        /// <param name="defaultValue">The default value to return if the attribute doesn't exist.</param>
        /// <returns>The resulting value.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="element" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="name"/> parameter is <see langword="null" /> or empty.
        /// </exception>
        /// <exception cref="XmlFormatException">
        /// <para>
        /// Attribute value doesn't match the required type.
        /// </para>
        /// <para>
        /// -or -
        /// </para>
        /// <para>
        /// Attribute value doesn't match the expected format.
        /// </para>
        /// </exception>
        public static T GetAttributeValue<T>(this XElement element, string name, T defaultValue)
            where T : struct
        {
            if (element == null)
                throw new ArgumentNullException("element");
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException("Value can't be null or empty.", "name");

            var attribute = element.Attribute(name);

            // Only a missing attribute returns the default; an attribute that exists with an empty
            // value still throws.
            return attribute == null ? defaultValue : GetValue<T>(attribute.Value);
        }

        /// <summary>
        /// Retrieves a value of an XML attribute with specified name from an XML element whose value might be a <see langword="null"/>
        /// if its value is missing or empty.
        /// </summary>
        /// <typeparam name="T">The type of the value to retrieve.</typeparam>
        /// <param name="element">The XML element that contains the attribute.</param>
        /// <param name="name">The name of the attribute to retrieve a value of.</param>
        /// <returns>The resulting nullable value.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="element" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="name"/> parameter is <see langword="null" /> or empty.
        /// </exception>
        /// <exception cref="XmlFormatException">
        /// <para>
        /// Attribute value doesn't match the required type.
        /// </para>
        /// <para>
        /// - or -
        /// </para>
        /// <para>
        /// Attribute value has an invalid format.
        /// </para>
        /// </exception>
        public static T? GetNullableAttributeValue<T>(this XElement element, string name)
            where T : struct
        {
            if (element == null)
                throw new ArgumentNullException("element");
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException("Value can't be null or empty.", "name");

            var attribute = element.Attribute(name);

            // Both a missing attribute and an empty one yield null, as in the reader overload
            // below.
            return attribute == null || String.IsNullOrEmpty(attribute.Value) ? default(T?) : GetValue<T>(attribute.Value);
        }

        /// <summary>
        /// Retrieves a value of an XML attribute with specified name from an XML element.
        /// </summary>
        /// <param name="element">The XML element that contains the attribute.</param>
        /// <param name="name">The name of the attribute to retrieve a value of.</param>
        /// <returns>The resulting value.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="element" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="name"/> parameter is <see langword="null" /> or empty.
        /// </exception>
        /// <exception cref="XmlFormatException">
        /// Attribute with name specified by <paramref name="name" /> parameter doesn't exist
        /// within <paramref name="element" /> XML element.
        /// </exception>
        public static string GetAttributeValue(this XElement element, string name)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException("Value can't be null or empty.", "name");

            var attribute = element.Attribute(name);
            if (attribute == null)
            {
                throw new XmlFormatException(
                    String.Format(CultureInfo.CurrentCulture,
                                  "Expected attribute '{0}' wasn't found on the XML element.",
                                  name));
            }

            // A present but empty attribute returns "" rather than throwing.
            return attribute.Value;
        }

        /// <summary>
        /// Retrieves a value of an XML attribute with specified name from an XML element.
        /// </summary>
        /// <param name="element">The XML element that contains the attribute.</param>
        /// <param name="name">The name of the attribute to retrieve a value of.</param>
        /// <param name="defaultValue">The default value to return if the attribute doesn't exist.</param>
        /// <returns>The resulting value.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="element" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="name"/> parameter is <see langword="null" /> or empty.
        /// </exception>
        public static string GetAttributeValue(this XElement element, string name, string defaultValue)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException("Value can't be null or empty.", "name");

            var attribute = element.Attribute(name);

            // A present but empty attribute returns "" and not the default.
            return attribute != null ? attribute.Value : defaultValue;
        }

        /// <summary>
        /// Retrieves a value of an XML element.
        /// </summary>
        /// <typeparam name="T">The type of the value to retrieve.</typeparam>
        /// <param name="element">The XML element to retrieve a value from.</param>
        /// <returns>The resulting value.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="element" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="XmlFormatException">
        /// <para>
        /// Element value doesn't match the required type.
        /// </para>
        /// <para>
        /// - or -
        /// </para>
        /// <para>
        /// Enum value doesn't match the required format is <see langword="null" /> or empty.
        /// </para>
        /// <para>
        /// - or -
        /// </para>
        /// <para>
        /// Element value doesn't match the expected format.
        /// </para>
        /// </exception>
        public static T GetValue<T>(this XElement element)
            where T : struct
        {
            if (element == null)
                throw new ArgumentNullException("element");

            // An empty element returns default(T), for example 0 or false, so it can't be told
            // apart from an explicit default value. Value joins the text of all descendant nodes.
            return String.IsNullOrEmpty(element.Value)
                       ? default(T)
                       : element.Value.GetValue<T>();
        }

        /// <summary>
        /// Retrieves a child XML element within an XML node element.
        /// </summary>
        /// <param name="container">The element to retrieve the element from.</param>
        /// <param name="name">
        /// The name of the inner element to retrieve.
        /// </param>
        /// <returns>The resulting XML element.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="container" /> parameter is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="name" /> parameter is <see langword="null" /> or empty.
        /// </exception>
        /// <exception cref="XmlFormatException">
        /// XML element doesn't contain an XML child element specified by <paramref name="name" /> parameter.
        /// </exception>
        public static XElement GetElement(this XContainer container, string name)
        {
            if (container == null)
                throw new ArgumentNullException("container");
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException("Value can't be null or empty.", "name");

            // The lookup uses a name with no namespace, so a child element in a namespace is not
            // found.
            var element = container.Element(name);
            if (element == null)
            {
                throw new XmlFormatException(
                    String.Format(CultureInfo.CurrentCulture,
                                  "Expected element '{0}' wasn't found within the XML element.",
                                  name));
            }

            return element;
        }

        /// <summary>
        /// Retrieves a child XML element within an XML node element. If the element doesn't exist,
        /// it's created, added to the node element and returned to the client.
        /// </summary>
        /// <param name="container">The element to retrieve the element from.</param>
        /// <param name="name">The qualified name of the inner element to retrieve or create.</param>
        /// <returns>The resulting XML element.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="container" /> parameter is <see langword="null" />.
        /// </para>
        /// <para>
        /// -or -
        /// </para>
        /// <para>
        /// <paramref name="name" /> parameter is <see langword="null" />.
        /// </para>
        /// </exception>
        public static XElement GetOrAddElement(this XContainer container, XName name)
        {
            if (container == null)
                throw new ArgumentNullException("container");
            if (name == null)
                throw new ArgumentNullException("name");

            var element = container.Element(name);
            if (element == null)
            {
                // A new element is appended as the last child, so repeated calls return that same
                // element rather than adding duplicates.
                element = new XElement(name);
                container.Add(element);
            }

            return element;
        }

        /// <summary>
        /// Gets the value of the element of the specified name of the container element if it exists.
        /// </summary>
        /// <typeparam name="T">The type of the element value.</typeparam>
        /// <param name="container">The element to retrieve the element value from.</param>
        /// <param name="elementName">The name of the element to retrieve the value of.</param>
        /// <returns>The resulting value if the element exists; otherwise, the default value of <typeparamref name="T"/>.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="container"/> is <see langword="null" />.
        /// </para>
        /// <para>
        /// -or -
        /// </para>
        /// <para>
        /// <paramref name="elementName" /> is <see langword="null" />.
        /// </para>
        /// </exception>
        /// <exception cref="XmlFormatException">
        /// <para>
        /// Element value doesn't match the required type.
        /// </para>
        /// <para>
        /// -or -
        /// </para>
        /// <para>
        /// Element value doesn't match the expected format.
        /// </para>
        /// </exception>
        public static T GetElementValue<T>(this XContainer container, string elementName)
            where T : struct
        {
            if (container == null)
                throw new ArgumentNullException("container");
            if (elementName == null)
                throw new ArgumentNullException("elementName");

            var element = container.Element(elementName);

            // A missing element returns default(T), but an element that exists and is empty
            // throws, unlike GetValue on XElement, which returns default.
            return element == null ? default(T) : GetValue<T>(element.Value);
        }

        #endregion

        #region XmlReader

        /// <summary>
        /// Reads the value of the element on which the reader is currently positioned.
        /// </summary>
        /// <typeparam name="T">The type of the element value to retrieve.</typeparam>
        /// <param name="reader">The reader to retrieve the value from.</param>
        /// <returns>The value of the element.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="reader" /> parameter is <see langword="null" />.
        /// </exception>
        /// <exception cref="XmlFormatException">
        /// <para>
        /// Element value doesn't match the required type.
        /// </para>
        /// <para>
        /// -or -
        /// </para>
        /// <para>
        /// Element value doesn't match the expected format.
        /// </para>
        /// </exception>
        public static T GetElementValue<T>(this XmlReader reader)
            where T : struct
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // ReadElementString throws XmlException if the reader is not on a simple text-only
            // element, and it advances the reader past that element.
            return reader.ReadElementString().GetValue<T>();
        }

        /// <summary>
        /// Gets the value of an attribute on which the reader is currently positioned.
        /// </summary>
        /// <typeparam name="T">The type of the element value to retrieve.</typeparam>
        /// <param name="reader">The reader to retrieve the value from.</param>
        /// <param name="attributeName">An attribute of the element.</param>
        /// <returns>The value of the attribute.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="reader" /> parameter is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="attributeName" /> is <see langword="null" /> or empty.
        /// </exception>
        /// <exception cref="XmlFormatException">
        /// <para>
        /// Attribute value doesn't match the required type.
        /// </para>
        /// <para>
        /// -or -
        /// </para>
        /// <para>
        /// Attribute value doesn't match the expected format.
        /// </para>
        /// </exception>
        public static T GetAttributeValue<T>(this XmlReader reader, string attributeName)
            where T : struct
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            if (String.IsNullOrEmpty(attributeName))
                throw new ArgumentException("Value can't be null or empty.", "attributeName");

            // A missing attribute gives null, which GetValue rejects with XmlFormatException.
            return reader.GetAttribute(attributeName).GetValue<T>();
        }

        /// <summary>
        /// Retrieves a value of an XML attribute with specified name from an XML element.
        /// </summary>
        /// <typeparam name="T">The type of the value to retrieve.</typeparam>
        /// <param name="reader">The <see cref="XmlReader"/> that's assumed to be on the element
        /// that contains the attribute.</param>
        /// <param name="name">The name of the attribute to retrieve a value of.</param>
        /// <param name="defaultValue">The default value to return if the attribute doesn't exist.</param>
        /// <returns>The resulting value.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="reader" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="name"/> parameter is <see langword="null" /> or empty.
        /// </exception>
        /// <exception cref="XmlFormatException">
        /// <para>
        /// Attribute value doesn't match the required type.
        /// </para>
        /// <para>
        /// - or -
        /// </para>
        /// <para>
        /// Attribute value doesn't match the expected format.
        /// </para>
        /// </exception>
        public static T GetAttributeValue<T>(this XmlReader reader, string name, T defaultValue)
            where T : struct
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException("Value can't be null or empty.", "name");

            var attribute = reader.GetAttribute(name);

            // Unlike the XElement overload, an empty attribute also returns the default here.
            return String.IsNullOrEmpty(attribute) ? defaultValue : GetValue<T>(attribute);
        }

        /// <summary>
        /// Retrieves a value of an XML attribute with specified name from an XML element whose
        /// attribute value might be a <see langword="null"/> if its value is missing or empty.
        /// </summary>
        /// <typeparam name="T">The type of the value to retrieve.</typeparam>
        /// <param name="reader">The <see cref="XmlReader"/> that's assumed to be on the element
        /// that contains the attribute.</param>
        /// <param name="name">The name of the attribute to retrieve a value of.</param>
        /// <returns>The resulting nullable value.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="reader" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="name"/> parameter is <see langword="null" /> or empty.
        /// </exception>
        /// <exception cref="XmlFormatException">
        /// <para>
        /// Attribute value doesn't match the required type.
        /// </para>
        /// <para>
        /// - or -
        /// </para>
        /// <para>
        /// Attribute value has an invalid format.
        /// </para>
        /// </exception>
        public static T? GetNullableAttributeValue<T>(this XmlReader reader, string name)
            where T : struct
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException("Xml element name can't be null or empty.", "name");

            var attribute = reader.GetAttribute(name);

            // Both a missing attribute and an empty one yield null.
            return String.IsNullOrEmpty(attribute) ? default(T?) : GetValue<T>(attribute);
        }

        /// <summary>
        /// Reads a collection of XML elements into a sequence whose items are
        /// created by the specified creation method.
        /// </summary>
        /// <typeparam name="T">The type of items contained by the set.</typeparam>
        /// <param name="reader">
        /// The <see cref="XmlReader" /> which should be on the container node.
        /// </param>
        /// <param name="itemName">The name of the item of the read set.</param>
        /// <param name="readAction">The function to read each item from the collection.</param>
        /// <returns>The resulting set.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="reader" /> is <see langword="null" />.
        /// </para>
        /// <para>
        /// -or -
        /// </para>
        /// <para>
        /// <paramref name="readAction" /> is <see langword="null" />.
        /// </para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="itemName" /> is <see langword="null" /> or empty.
        /// </exception>
        public static IEnumerable<T> GetCollection<T>(this XmlReader reader, string itemName, Func<XmlReader, T> readAction)
        {
            // This method is an iterator, so these checks, and the reading itself, only run when
            // the sequence is first enumerated. The reader's position moves only while the caller
            // enumerates, and the sequence can be read just once.
            if (reader == null)
                throw new ArgumentNullException("reader");
            if (String.IsNullOrEmpty(itemName))
                throw new ArgumentException("Value can't be null or empty.", "itemName");
            if (readAction == null)
                throw new ArgumentNullException("readAction");

            // A self-closing container has no end tag, so ReadStartElement and ReadEndElement
            // would fail. Skip consumes it whole.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                yield break;
            }

            reader.ReadStartElement();

            reader.MoveToContent();
            // Stopping at None guards against looping forever if the input ends before the
            // container's end tag.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // The readAction must consume the whole item element, including its end tag;
                    // otherwise MoveToContent stays on the same node and the loop repeats it.
                    if (reader.LocalName == itemName)
                        yield return readAction(reader);
                    else
                        reader.Skip();
                }
                else
                {
                    reader.Skip();
                }

                reader.MoveToContent();
            }

            // This only runs after the caller has enumerated to the end. If enumeration stops
            // early, the reader is left inside the container.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Reads a collection of items imlementing the <see cref="IXmlSerializable"/>
        /// interface into a sequence.
        /// </summary>
        /// <typeparam name="T">
        /// The type of items contained by the set. It's required that
        /// it implements the <see cref="IXmlSerializable"/> interface.
        /// </typeparam>
        /// <param name="reader">
        /// The <see cref="XmlReader" /> which should be on the container node.
        /// </param>
        /// <param name="itemName">The name of the item of the read set.</param>
        /// <param name="create">The method that creates items.</param>
        /// <returns>The resulting set.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="reader" /> is <see langword="null" />.
        /// </para>
        /// <para>
        /// -or -
        /// </para>
        /// <para>
        /// <paramref name="create" /> is <see langword="null" />.
        /// </para>
        /// </exception>
        public static IEnumerable<T> GetCollection<T>(this XmlReader reader, string itemName, Func<T> create)
            where T : IXmlSerializable
        {
            // reader and itemName are checked only when enumeration starts, by the inner overload.
            // create is checked here, at call time.
            if (create == null)
                throw new ArgumentNullException("create");
            return reader.GetCollection(itemName, xmlReader =>
                                       {
                                           var item = create();
                                           // A null item from create is yielded as it is and its
                                           // XML is not read, which leaves the reader on the item.
                                           // This can loop, because the inner loop never advances
                                           // past that item.
                                           if (item != null)
                                               item.ReadXml(xmlReader);

                                           return item;
                                       });
        }

        /// <summary>
        /// Reads a collection of items imlementing the <see cref="IXmlSerializable"/>
        /// interface into a sequence.
        /// </summary>
        /// <typeparam name="T">
        /// The type of items contained by the set. It's required that
        /// it implements the <see cref="IXmlSerializable"/> interface.
        /// </typeparam>
        /// <param name="reader">
        /// The <see cref="XmlReader" /> which should be on the container node.
        /// </param>
        /// <param name="itemName">The name of the item of the read set.</param>
        /// <returns>The resulting set.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="reader" /> is <see langword="null" />.
        /// </exception>
        public static IEnumerable<T> GetCollection<T>(this XmlReader reader, string itemName)
            where T : IXmlSerializable, new()
        {
            return reader.GetCollection(itemName, () => new T());
        }

        /// <summary>
        /// Creates an object and reads it from the element the reader is on.
        /// </summary>
        /// <typeparam name="T">The type of object, implementing <see cref="IXmlSerializable"/>.</typeparam>
        /// <param name="reader">The <see cref="XmlReader" /> which should be on the object's element.</param>
        /// <param name="create">The method that creates the object.</param>
        /// <returns>The object read.</returns>
        public static T ToObject<T>(this XmlReader reader, Func<T> create)
            where T : IXmlSerializable
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            if (create == null)
                throw new ArgumentNullException("create");

            var item = create();
            item.ReadXml(reader);
            return item;
        }

        #endregion

        #region Xml Serialization

        /// <summary>
        /// Writes a sequence of items implementing the <see cref="IXmlSerializable"/> interface.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the item contained by the sequence. It's required that
        /// it implements the <see cref="IXmlSerializable"/> interface.
        /// </typeparam>
        /// <param name="writer">The <see cref="XmlWriter"/> to write the content of the sequence to.</param>
        /// <param name="set">The sequence to read.</param>
        /// <param name="elementName">The name of the collection element.</param>
        public static void WriteEnumerable<T>(this XmlWriter writer, IEnumerable<T> set, string elementName)
            where T : IXmlSerializable
        {
            // Each item's WriteXml writes its own element, because no wrapper element is written
            // per item here.
            writer.WriteEnumerable(set, elementName, (xmlWriter, item) => item.WriteXml(xmlWriter));
        }

        /// <summary>
        /// Writes a sequence of items implementing the <see cref="IXmlSerializable"/> interface.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the item contained by the sequence. It's required that
        /// it implements the <see cref="IXmlSerializable"/> interface.
        /// </typeparam>
        /// <param name="writer">The <see cref="XmlWriter"/> to write the content of the sequence to.</param>
        /// <param name="set">The sequence to read.</param>
        /// <param name="collectionName">The name of the collection element.</param>
        /// <param name="elementName">The name of the element to write for each item.</param>
        public static void WriteEnumerable<T>(this XmlWriter writer, IEnumerable<T> set, string collectionName, string elementName)
            where T : IXmlSerializable
        {
            writer.WriteEnumerable(set, collectionName, (xmlWriter, item) =>
                                                       {
                                                           // Each item is wrapped in an elementName element,
                                                           // and WriteXml writes only the item's content and
                                                           // attributes inside it.
                                                           xmlWriter.WriteStartElement(elementName);
                                                           item.WriteXml(xmlWriter);
                                                           xmlWriter.WriteEndElement();
                                                       });
        }

        /// <summary>
        /// Writes a sequence of items to an XML elements.
        /// </summary>
        /// <typeparam name="T">The type of the item contained by the sequence.</typeparam>
        /// <param name="writer">The <see cref="XmlWriter"/> to write the content of the sequence to.</param>
        /// <param name="set">The sequence to read.</param>
        /// <param name="elementName">The name of the collection element.</param>
        /// <param name="writeAction">The action to write item's content.</param>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="writer"/> is <see langword="null"/>.
        /// </para>
        /// <para>
        /// -or -
        /// </para>
        /// <para>
        /// <paramref name="writeAction"/> is <see langword="null"/>.
        /// </para>
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="elementName"/> is <see langword="null" /> or empty.
        /// </exception>
        public static void WriteEnumerable<T>(this XmlWriter writer, IEnumerable<T> set, string elementName, Action<XmlWriter, T> writeAction)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            // A null sequence writes nothing at all, not even an empty collection element. This
            // check comes before the other argument checks, so a null writeAction with a null set
            // does not throw.
            if (set == null)
                return;
            if (writeAction == null)
                throw new ArgumentNullException("writeAction");
            if (String.IsNullOrEmpty(elementName))
                throw new ArgumentException("Value can't be null or empty.", "elementName");

            // An empty sequence still produces an empty collection element.
            writer.WriteStartElement(elementName);

            foreach (var item in set)
                writeAction(writer, item);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the elements and attributes having the <see cref="XNode"/> or <see cref="XAttribute"/>
        /// type passed in <paramref name="content"/> argument.
        /// </summary>
        /// <param name="writer">An object of type <see cref="XmlWriter"/> for output.</param>
        /// <param name="content">An object of type <see cref="XObject"/>. Typically, this is an <see cref="XNode"/>
        /// or an <see cref="XAttribute"/></param>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="writer"/> is <see langword="null" />.
        /// </para>
        /// <para>
        /// -or -
        /// </para>
        /// <para>
        /// <paramref name="content"/> is <see langword="null" />.
        /// </para>
        /// </exception>
        public static void Write(this XmlWriter writer, params object[] content)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (content == null)
                throw new ArgumentNullException("content");

            // The params array is itself an object[], so WriteContent walks it item by item.
            writer.WriteContent(content);
        }

        /// <summary>
        /// This is shared by every typed read. Null or empty text always throws, so callers that
        /// want a default for empty input must check for it first.
        /// </summary>
        private static T GetValue<T>(this string text)
            where T : struct
        {
            if (string.IsNullOrEmpty(text))
                throw new XmlFormatException("Value is null or empty.");

            var type = typeof(T);
            // Enums are parsed by name or number and without case, so "red", "Red" and "1" are all
            // accepted. Numeric strings that match no defined member still parse.
            if (type.IsEnum)
            {
                T value;
                if (!Enum.TryParse(text, true, out value))
                    throw new XmlFormatException("XML content doesn't match the expected type.");
                return value;
            }
            // The type converter is used with the invariant culture, so "1.5" parses the same way
            // regardless of the machine locale.
            var converter = TypeDescriptor.GetConverter(typeof(T));
            if (!converter.IsValid(text))
            {
                // BooleanConverter accepts only "true" and "false". XmlConvert.ToBoolean also
                // accepts the XML Schema forms "1" and "0", so "1" gives true.
                if (Type.GetTypeCode(type) == TypeCode.Boolean)
                {
                    try
                    {
                        // Bit hacky. we need to convert allowed values of [0,1] to System.Boolean element type. See .NET 4 documentation.
                        return (T)Convert.ChangeType(XmlConvert.ToBoolean(text), TypeCode.Boolean, CultureInfo.InvariantCulture);
                    }
                    catch (FormatException) { }
                }
                throw new XmlFormatException("XML content doesn't match the expected type.");
            }

            try
            {
                // TypeConverters can wrap parse failures in Exception rather than FormatException,
                // so not every failure becomes XmlFormatException.
                return (T)converter.ConvertFrom(null, CultureInfo.InvariantCulture, text);
            }
            catch (FormatException ex)
            {
                throw new XmlFormatException("XML content doesn't match the expected format.", ex);
            }
        }

        private static void WriteContent(this XmlWriter writer, object content)
        {
            // The order of the checks matters. A string is an IEnumerable of chars, so it must be
            // handled before the enumerable branch or it would be written char by char.
            var node = content as XNode;
            if (node != null)
            {
                node.WriteTo(writer);
                return;
            }
            var text = content as string;
            // Empty strings fall through every branch except the last, and are written as 0
            // characters because the IEnumerable branch yields nothing for them.
            if (!String.IsNullOrEmpty(text))
            {
                writer.WriteString(text);
                return;
            }
            var attribute = content as XAttribute;
            if (attribute != null)
            {
                // Only XAttribute objects reach here, because XAttribute is not an XNode. The
                // prefix is left for the writer to resolve from the namespace.
                writer.WriteAttributeString(attribute.Name.LocalName, attribute.Name.NamespaceName, attribute.Value);
                return;
            }
            var objArray = content as object[];
            if (objArray != null)
            {
                foreach (var obj in objArray)
                    writer.WriteContent(obj);
                return;
            }
            // Null and objects of any other type are silently ignored.
            var enumerable = content as System.Collections.IEnumerable;
            if (enumerable != null)
                foreach (var obj in enumerable)
                    writer.WriteContent(obj);
        }

        #endregion
    }
}
