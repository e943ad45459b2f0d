/*
 * Holds a label as lines of parts and reads and writes that structure as custom XML.
 * DefinitionCode joins each line's part texts and the lines with newlines, and DynamicParts yields
 * every part that is not a Constant. ReadXml consumes the wrapper element, replaces the lines from
 * a LabelDefinitionLines child and skips anything else. LabelDefinitionLine repeats that pattern
 * one level down for its parts.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace Jalvono.MAX.Common.Data.LabelDefinitions
{
    [Serializable]
    public class DynamicLabelDefinition : IXmlSerializable
    {
        private const string LabelDefinitionLinesElementName = "LabelDefinitionLines";
        private const string LabelDefinitionLineElementName = "LabelDefinitionLine";
        private const string TagStart = "{";
        private const string TagEnd = "}";

        private Collection<LabelDefinitionLine> labelDefinitionLines = new Collection<LabelDefinitionLine>();

        [XmlArrayItem(typeof(LabelDefinitionLine))]
        public Collection<LabelDefinitionLine> LabelDefinitionLines
        {
            get { return labelDefinitionLines; }
            set { labelDefinitionLines = value; }
        }

        public string DefinitionCode
        {
            get
            {
                // Get the string binding that matches the XML setup
                return String.Join(Environment.NewLine, labelDefinitionLines.Select(l => String.Join(String.Empty, l.ListLabelParts.Select(p => p.Text))));
            }
        }

        public DynamicLabelDefinition()
        {
        }

        public System.Collections.Generic.IEnumerable<LabelDefinitionPart> DynamicParts
        {
            get
            {
                // Flattens parts across all lines in order; the query is deferred, so it reflects
                // the collections at enumeration time.
                return this.LabelDefinitionLines.SelectMany(l => l.ListLabelParts.Where(p => p.PartType != LabelDefinitionPart.PartTypeCode.Constant));
            }
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Consumes the wrapper start tag and skips whitespace, so the loop sees only child
            // elements or the closing tag; None stops it at end of input.
            reader.ReadStartElement();
            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.LocalName == LabelDefinitionLinesElementName)
                    {
                        //Read in the Label Definition Part Objects from the XML
                        var readLabelDefinitionLines = reader.GetCollection<LabelDefinitionLine>(LabelDefinitionLineElementName).ToList();

                        // Replaces rather than appends, so a second LabelDefinitionLines element
                        // overwrites the first.
                        this.labelDefinitionLines = new Collection<LabelDefinitionLine>(readLabelDefinitionLines);
                    }
                    else
                    {
                        // Skip passes over the whole unknown element, children included, keeping
                        // the loop at sibling level.
                        reader.Skip();
                    }
                }
                else
                {
                    reader.Skip();
                }
                reader.MoveToContent();
            }
            // Consumes the wrapper's closing tag so the caller's reader is left just past this
            // object.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            WriteXml(writer, "DynamicLabelDefinition");
        }

        public void WriteXml(XmlWriter writer, string elementName)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.WriteStartElement(elementName);
            // Uses the same collection element name that ReadXml looks for, so written output
            // reads back.
            writer.WriteEnumerable<LabelDefinitionLine>(LabelDefinitionLines, LabelDefinitionLinesElementName);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Single line definition for a single label
        /// </summary>
        [Serializable]
        public class LabelDefinitionLine : IXmlSerializable
        {
            private const string ListLabelPartsElementName = "ListLabelParts";
            private Collection<LabelDefinitionPart> listLabelParts = new Collection<LabelDefinitionPart>();

            public Collection<LabelDefinitionPart> ListLabelParts
            {
                get { return listLabelParts; }
                set { listLabelParts = value; }
            }

            public XmlSchema GetSchema()
            {
                return null;
            }

            public void ReadXml(XmlReader reader)
            {
                if (reader == null)
                {
                    throw new ArgumentNullException("reader");
                }

                reader.ReadStartElement();
                reader.MoveToContent();
                while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.LocalName == LabelDefinitionLine.ListLabelPartsElementName)
                        {
                            // Same pattern as the outer reader: the ListLabelParts child replaces
                            // the parts, read as LabelDefinitionPart elements.
                            ListLabelParts = new Collection<LabelDefinitionPart>(reader.GetCollection<LabelDefinitionPart>("LabelDefinitionPart").ToList());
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
                if (writer == null)
                {
                    throw new ArgumentNullException("writer");
                }

                // The element name is the outer constant that the outer ReadXml passes to
                // GetCollection, so lines written here are found again on read.
                writer.WriteStartElement(LabelDefinitionLineElementName);
                // With null parts an empty line element is written; reading it back leaves the
                // default empty collection.
                if (ListLabelParts != null)
                {
                    writer.WriteStartElement(ListLabelPartsElementName); //Not strictly necessary, but nice for readability
                    foreach (var labelDefinitionPart in ListLabelParts)
                    {
                        // Each part writes its own element inside ListLabelParts.
                        labelDefinitionPart.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }
        #endregion IXmlSerializable Members
    }
}
