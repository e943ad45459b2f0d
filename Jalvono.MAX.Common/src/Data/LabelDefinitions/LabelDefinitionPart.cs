/*
 * Describes one part of a report element label: its part type, constant text, key type key, nested
 * label definition and display type code. It reads and writes itself as XML through
 * IXmlSerializable. ReadXml accepts child elements in any order, skips elements it does not
 * recognise, and leaves unread properties at their defaults. WriteXml always emits the parts in a
 * fixed order inside its own LabelDefinitionPart element and leaves out the nested label
 * definition when it is null.
 */
using System;
using System.Linq; // anywhere we use extension-methods must have this
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Reporting.Common;

namespace Jalvono.MAX.Common.Data.LabelDefinitions
{
    #region Import/Export  [ Part ]

    [Serializable]
    public class LabelDefinitionPart : IXmlSerializable
    {
        #region Enums

        /// <summary>
        /// Chooses which value a part displays; the members before Undefined and those after it
        /// form two groups.
        /// </summary>
        public enum DisplayTypeCode
        {
            //These will be determined by the ReportElementHierarchyDataItem
            KeyCode,
            KeyDescription,
            CombinedViewCode,
            CombinedViewDescription,
            HopperName,
            CalendarNodeName,
            CalendarNodeFiscalYear,
            HierarchyName,
            HierarchyDescription,
            HierarchyNodeName,
            HierarchyNodeDescription,
            HierarchyNodeLabel,
            HierarchyNodeFilter,
            HierarchyNodeAllocation,
            //Will be used to denote queriable items
            //which have an undefined value
            Undefined,
            SystemSystemDate,
            SystemSystemTime,
            SystemFolioLastRefreshDate,
            SystemFolioLastRefreshTime,
            SystemFolioReportingDate,
            SystemFolioCreationDate,
            SystemFolioCreationTime,
            SystemFolioLastModifiedDate,
            SystemFolioLastModifiedTime,
            SystemFolioName,
            SystemFolioDescription,
            SystemHierarchyName,
            SystemHierarchyDescription,
            SystemFolioRoundToValue,
            SystemHierarchyNodeName,
            SystemHierarchyNodeDescription,
            SystemHierarchyNodeLabel,
            SystemFolioReportingDateShort,
            SystemFolioReportingDateLong,
            RepeatingReportElement
        }

        public enum PartTypeCode
        {
            Constant,
            Key,
            CombinedView,
            Hierarchy,
            Hopper,
            Calendar,
            Undefined,
            System,
            Parameter,
            Context
        }

        #endregion

        #region Constants

        public const string XmlElementName = "LabelDefinitionPart";
        private const string PartTypeElementName = "PartType";
        private const string TextElementName = "Text";
        private const string KeyTypeKeyElementName = "MyKeyTypeKey";
        private const string DisplayTypeCodeElementName = "MyDisplayTypeCode";

        #endregion

        #region Properties

        public PartTypeCode PartType { get; set; }

        public string Text { get; set; }

        public KeyTypeKey MyKeyTypeKey { get; set; }

        public ReportElementLabelDefinition LabelDefinition { get; set; }

        public DisplayTypeCode MyDisplayTypeCode { get; set; }

        #endregion // Properties

        #region XML [ Serialization ]

        /// <summary>
        /// IXmlSerializable implementations return null here.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }


        public void ReadXml (XmlReader reader)
        {
            // The reader is required; a null reader throws before any state is touched.
            if (reader == null) throw new ArgumentNullException ("reader");

            // Move to element and skip empty collections
            reader.MoveToElement();

            // A self-closing element carries no children. Skip moves the reader past it so the
            // caller stays positioned, and every property keeps its default.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            // Read in the start element
            reader.ReadStartElement();

            // Move to the content
            reader.MoveToContent();

            // Read the XML until we hit an end element
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                // Determine what type of node this is
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Read the content
                    switch (reader.LocalName)
                    {
                        // Children are matched by local name, so their order in the XML does not
                        // matter; each case consumes its whole element before MoveToContent.
                        case PartTypeElementName:
                            PartType = reader.GetElementValue<PartTypeCode> ();
                            break;
                        case TextElementName:
                            Text = reader.ReadElementString();
                            break;
                        case KeyTypeKeyElementName:
                            // XNode.ReadFrom consumes the entire element and leaves the reader on
                            // the next node.
                            MyKeyTypeKey = KeyTypeKey.FromXml(XNode.ReadFrom(reader) as XElement);
                            break;
                        // This case matches a literal element name, while WriteXml lets the nested
                        // definition's own WriteXml choose its name, so the two must agree for the
                        // part to round-trip.
                        case "LabelDefinition":
                            // A new definition is created only when the element is present;
                            // otherwise LabelDefinition stays null.
                            LabelDefinition = new ReportElementLabelDefinition();
                            LabelDefinition.ReadXml(reader);
                            break;
                        case DisplayTypeCodeElementName:
                            MyDisplayTypeCode = reader.GetElementValue<DisplayTypeCode>();
                            break;
                        // Unknown elements are skipped rather than rejected, so XML containing
                        // extra elements still loads.
                        default:
                            // Skip any unknown elements
                            reader.Skip();
                            break;
                    }
                }
                else
                {
                    // Skip any unknown element types
                    reader.Skip();
                }

                // Move to the next content
                reader.MoveToContent();
            }

            // Finish reading the element
            reader.ReadEndElement();

        }

        /// <summary>
        /// Emits PartType, Text, the key type key, the label definition and the display type code
        /// in that order. A null LabelDefinition is left out through the null-conditional call, and
        /// ReadXml then leaves it null.
        /// </summary>
        public void WriteXml (XmlWriter writer)
        {
            // The writer is required; a null writer throws before anything is written.
            if (writer == null) throw new ArgumentNullException ("writer");

            // Write the element
            writer.WriteStartElement (XmlElementName);
            
            // Write the PartType
            writer.WriteEnumStringElement(PartTypeElementName, PartType);

            // Write the text
            writer.WriteElementString(TextElementName, Text);

            // Write the key type keys
            MyKeyTypeKey.ToXml(KeyTypeKeyElementName).WriteTo (writer);

            // Write the LabelDefinition
            ((ElvaVio.Reporting.Common.LabelDefinition)LabelDefinition)?.WriteXml (writer);

            // Write the report element
            writer.WriteEnumStringElement(DisplayTypeCodeElementName, MyDisplayTypeCode);

            // Write the end element
            writer.WriteEndElement();
        }
                    
        #endregion // XML [ Serialization ]
    }
    #endregion //Export/Import [ Part ]

}
