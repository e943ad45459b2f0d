/*
 * Serializes a cut or copied set of report part definitions, with a width and height, to and from
 * XML through IXmlSerializable. WriteXml puts the three scalar values as attributes on the element
 * the serializer has already opened, then writes a definitions element with one definition child
 * per entry. ReadXml reads those attributes back, steps inside the element and turns the
 * definition children into an array, skipping any other nodes. GetSchema returns null.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    [XmlRoot("CopyDefinitionInfo")]
    public class CopyDefinitionInfo : IXmlSerializable
    {
        private const string IsCutOperationAttributeName = "isCutOperation";
        private const string WidthAttributeName = "width";
        private const string HeightAttributeName = "height";
        private const string ReportDefinitionsElementName = "definitions";
        private const string ReportDefinitionElementName = "definition";

        public bool IsCutOperation { get; set; }

        public IEnumerable<ReportPartContent> ReportDefinitions { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the reader on this object's start tag and leaves it just past the matching end
        /// tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // The attributes have to be read before ReadStartElement, because once the reader
            // moves into content the start tag's attributes can no longer be reached.
            IsCutOperation = reader.GetAttributeValue<bool>(IsCutOperationAttributeName);
            Width = reader.GetAttributeValue<int>(WidthAttributeName);
            Height = reader.GetAttributeValue<int>(HeightAttributeName);

            // Move down to content
            reader.ReadStartElement();
            // Skips whitespace and comments, so the loop starts on an element or on the end tag.
            reader.MoveToContent();

            // Process elements until we've reached the end element
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case ReportDefinitionsElementName:
                            // ToArray stores a materialized array instead of the sequence
                            // GetCollection returns.
                            this.ReportDefinitions = reader.GetCollection<ReportPartContent>(ReportDefinitionElementName).ToArray();
                            break;
                        default:
                            // Unknown elements and non-element nodes are skipped so the loop
                            // always advances toward the end tag.
                            reader.Skip();
                            break;
                    }
                }
                else
                {
                    reader.Skip();
                }
            }

            // Move off end element
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // XmlConvert writes the boolean as true or false and the integers culture-invariant,
            // which matches how they are parsed back.
            writer.Write(
                new System.Xml.Linq.XAttribute(IsCutOperationAttributeName, System.Xml.XmlConvert.ToString(this.IsCutOperation)),
                new System.Xml.Linq.XAttribute(WidthAttributeName, System.Xml.XmlConvert.ToString(this.Width)),
                new System.Xml.Linq.XAttribute(HeightAttributeName, System.Xml.XmlConvert.ToString(this.Height)));

            WriteReportDefinitions(writer);
        }

        private void WriteReportDefinitions(XmlWriter writer)
        {
            writer.WriteStartElement(ReportDefinitionsElementName);

            foreach (var reportDefinition in this.ReportDefinitions)
            {
                writer.WriteStartElement(ReportDefinitionElementName);
                // A null entry still gets an empty definition element, so the number of definition
                // elements equals the number of entries.
                reportDefinition?.WriteXml(writer);

                // ReportDefinition
                writer.WriteEndElement();
            }

            // ReportDefinitions
            writer.WriteEndElement();
        }
    }
}
