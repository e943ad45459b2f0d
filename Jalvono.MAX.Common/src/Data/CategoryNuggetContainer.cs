/*
 * Wraps an optional NuggetData so it can be cloned, compared and serialized as a unit. ReadXml
 * fills this instance straight from the reader, and WriteXml writes a NuggetData child only when
 * one is set, so a null NuggetData survives a round trip as an absent element. IsEmpty treats a
 * missing NuggetData and an empty one alike.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Jalvono.MAX.Common.Data
{
    [Serializable]
    public class CategoryNuggetContainer : ICloneable, IXmlSerializable
    {
        public const string XmlElementName = "CategoryNuggetContainer";
        public NuggetData NuggetData { get; internal set; }


        #region Constructors

        public CategoryNuggetContainer()
        {
        }

        /// <summary>
        /// Deep-copies the NuggetData. A null NuggetData in the source stays null in the copy.
        /// </summary>
        private CategoryNuggetContainer(CategoryNuggetContainer src)
            : this(src.NuggetData == null ? null : src.NuggetData.Clone() as NuggetData)
        {
        }

        /// <summary>
        /// Stores the given reference as it is; null is accepted and makes IsEmpty true.
        /// </summary>
        public CategoryNuggetContainer(NuggetData nuggetData)
        {
            NuggetData = nuggetData;            
        }
        #endregion

        #region ICloneable Members

        public object Clone()
        {
            return new CategoryNuggetContainer(this);
        }

        #endregion

        #region Object Type Methods
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool IsEmpty()
        {
            return (NuggetData == null || NuggetData.IsEmpty == true);
        }

        /// <summary>
        /// Null-safe version of Equals.  
        /// Objects passed as parameter do not have to
        /// be CategoryNuggetContainer.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Only NuggetData is compared, so two distinct containers holding equal data are
            // equal.
            CategoryNuggetContainer target = obj as CategoryNuggetContainer;
            if (target == null)
            {
                return false;
            }

            return Utilities.CheckEquals(this.NuggetData, target.NuggetData);            
        }
        #endregion

        #region IXmlSerializable implementation
        public XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// Expects the reader on the container's element and consumes it through its end tag; a
        /// self-closing element returns at once and leaves NuggetData unchanged.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                switch (reader.NodeType)
                {

                    case XmlNodeType.Element:
                        switch (reader.LocalName)
                        {
                            // A fresh NuggetData replaces any previous one and reads its own
                            // element; if the XML holds several, the last one wins.
                            case "NuggetData":
                                NuggetData = new NuggetData();
                                NuggetData.ReadXml(reader);
                                break;

                            default:
                                // Unknown children are skipped whole, so extra elements do not
                                // stop the read.
                                reader.Skip();
                                break;
                        }
                        break;
                    default:
                        reader.Skip();
                        break;
                }
                // Steps over whitespace and comments, so the loop sees the next element or the end
                // tag.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The caller writes the wrapper; only the NuggetData child is written here, under the
            // element name ReadXml looks for.
            if (NuggetData != null)
            {
                writer.WriteStartElement("NuggetData");
                NuggetData.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
