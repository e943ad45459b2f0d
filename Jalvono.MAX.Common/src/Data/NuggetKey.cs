using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

#nullable disable

namespace Jalvono.MAX.Common.Data
{
    [Serializable]
    public struct NuggetKey : IComparable, IXmlSerializable
    {
        internal const string XmlElementName = "NuggetKey";
        private const string NameElementName = "Name";

        /// <summary>
        /// This is a static field, not a readonly one. Because NuggetKey is a struct, reading it
        /// always gives a copy.
        /// </summary>
        public static NuggetKey Empty = new NuggetKey(string.Empty);

        #region Properties

        /// <summary>
        /// Null is possible when the key comes from the default constructor; ToString turns null
        /// into an empty string.
        /// </summary>
        internal string Name { get; private set; }

        #endregion

        #region Constructors

        public NuggetKey(string name)
        {
            Name = name;
        }

        //should only be used internally (as constructors are not supported by interfaces)
        public NuggetKey(NuggetKey a)
        {
            // don't clone strings as they are immutable
            Name = a.Name;
        }

        #endregion

        public override string ToString()
        {
            // We should decide what this should do, but for now this makes development easier
            // so that when debuggers build strings, that string returns something that is less verbose
            return Name ?? string.Empty;
        }

        /// <summary>
        /// Throws if the object is not a NuggetKey. Uses an ordinal comparison, so the order does
        /// not depend on culture.
        /// </summary>
        public int CompareTo(object obj)
        {
            NuggetKey nk = (NuggetKey)obj;
            return StringComparer.Ordinal.Compare(Name, nk.Name);
        }

        // This method prepares a string that should only be used for generating a hash code, not anything else
        // especially not for display or serialization.
        internal string ToHashCodeString()
        {
            return ToString();
        }

        /// <summary>
        /// A null Name and an empty Name give the same hash. Equals still treats them as different,
        /// which is allowed for a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return ToHashCodeString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The cast throws on null or on any type that is not a NuggetKey, instead of returning
            // false.
            NuggetKey nk = (NuggetKey)obj;
            return (Name == nk.Name);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            reader.MoveToElement();

            //If it is an Empty element, return immediately
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            // Elements other than Name are skipped. If no Name element is present, Name keeps its
            // current value.
            reader.ReadStartElement();

            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.LocalName == NameElementName)
                    {
                        Name = reader.ReadElementString();
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
                else
                {
                    reader.Skip();
                }
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            WriteXml(writer, XmlElementName);
        }

        public void WriteXml(XmlWriter writer, string elementName)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            if (string.IsNullOrEmpty(elementName))
                throw new ArgumentException("Value can't be null or empty.", nameof(elementName));

            writer.WriteStartElement(elementName);
            writer.WriteElementString(NameElementName, Name);
            writer.WriteEndElement();
        }
    }
}
