/*
 * Holds cell-level report options, makes deep copies of them and moves them to and from XML as
 * attributes of an element that the caller opens and closes. Property initializers give a new
 * instance its defaults, and ReadXml then overwrites every property from the current element's
 * attributes. WriteXml writes every property as an attribute but never writes the element itself,
 * so the caller must wrap the call in a start and end element. Any new option has to be added in
 * all four places (property, DeepClone, ReadXml and WriteXml), or it is lost on cloning or on a
 * save and reload.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Type for cell-level report options.
    /// </summary>
    public class ReportOptions : IXmlSerializable, IDeepCloneable<ReportOptions>
    {
        /// <summary>
        /// ReadXml and WriteXml share these attribute names, so renaming one stops XML that was
        /// written under the old name from being read back into that option.
        /// </summary>
        private const string AreDatesRelativeByDefaultAttributeName = "areDatesRelativeByDefault";
        private const string AutoFitColumnsOnRefreshAttributeName = "autoFitColumnsOnRefresh";
        private const string RoundingAttributeName = "rounding";
        private const string DisplayZeroForBlankAttributeName = "displayZeroForBlank";
        private const string ClearDataOnSaveAttributeName = "clearDataOnSave";
        private const string ExpandColumnsLeftAttributeName = "expandColumnsLeft";
        private const string ExpandRowsBelowAttributeName = "expandRowsBelow";
        private const string RefreshOnExpandAttributeName = "refreshOnExpand";
        private const string UpdateExpandedElementsOnRefreshAttributeName = "updateExpandedElementsOnRefresh";
        private const string UpdateReportGroupsOnRefreshAttributeName = "updateReportGroupsOnRefresh";
        /// <summary>
        /// Read once from the settings proxy when the type is first used, then shared by the
        /// property initializer and ReadXml, so a new instance and a read with the attribute absent
        /// start from the same value.
        /// </summary>
        private static readonly bool defaultUpdateReportGroupsOnRefreshValue = SettingsProxy.UpdateReportGroupsOnRefresh;

        public ReportOptions()
        {
        }

        /// <summary>
        /// These initial values apply only to instances built by the constructor; ReadXml replaces
        /// every one of them.
        /// </summary>
        public bool AreDatesRelativeByDefault { get; set; } = true;

        public bool AutoFitColumnsOnRefresh { get; set; } = true;

        /// <summary>
        /// Stored in XML as the enum's integer value; see the cast in WriteXml and ReadXml.
        /// </summary>
        public Rounding Rounding { get; set; } = Rounding.Billions;

        public bool DisplayZeroForBlank { get; set; } = true;

        /// <summary>
        /// These three options start as false, unlike most of the others, which start as true.
        /// </summary>
        public bool ClearDataOnSave { get; set; }

        public bool ExpandColumnsLeft { get; set; }

        public bool ExpandRowsBelow { get; set; }

        public bool RefreshOnExpand { get; set; } = true;

        public bool UpdateExpandedElementsOnRefresh { get; set; } = true;

        public bool UpdateReportGroupsOnRefresh { get; set; } = defaultUpdateReportGroupsOnRefreshValue;

        public ReportOptions DeepClone()
        {
            // Every property is a bool or an enum, so copying the values gives a fully independent
            // instance.
            return new ReportOptions()
            {
                AreDatesRelativeByDefault = this.AreDatesRelativeByDefault,
                AutoFitColumnsOnRefresh = this.AutoFitColumnsOnRefresh,
                DisplayZeroForBlank = this.DisplayZeroForBlank,
                ClearDataOnSave = this.ClearDataOnSave,
                Rounding = this.Rounding,
                RefreshOnExpand = this.RefreshOnExpand,
                ExpandColumnsLeft = this.ExpandColumnsLeft,
                ExpandRowsBelow = this.ExpandRowsBelow,
                UpdateExpandedElementsOnRefresh = this.UpdateExpandedElementsOnRefresh,
                UpdateReportGroupsOnRefresh = this.UpdateReportGroupsOnRefresh
            };
        }

        /// <summary>
        /// Gets the description of the serialized XML.
        /// </summary>
        /// <returns>The description of the serialized XML. If null returned an exception was thrown.</returns>
        /// <remarks>This will always return null, the serialized file will never contain metadata.</remarks>
        public XmlSchema GetSchema()
        {
            // Returning null follows the usual IXmlSerializable practice when no schema is
            // provided.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Moves onto the element so that the attribute reads below see its attributes; the
            // options are stored only as attributes and never as child elements.
            reader.MoveToContent();
            this.AreDatesRelativeByDefault = reader.GetAttributeValue<bool>(AreDatesRelativeByDefaultAttributeName);
            this.AutoFitColumnsOnRefresh = reader.GetAttributeValue<bool>(AutoFitColumnsOnRefreshAttributeName);
            // Converts the integer written by WriteXml back to the enum.
            this.Rounding = (Rounding)reader.GetAttributeValue<int>(RoundingAttributeName);
            this.DisplayZeroForBlank = reader.GetAttributeValue<bool>(DisplayZeroForBlankAttributeName);

            // Unlike the four reads above, these six pass a second argument of the attribute's
            // type alongside the name; the last one passes the settings-derived value that also
            // initializes the property.
            this.ClearDataOnSave = reader.GetAttributeValue<bool>(ClearDataOnSaveAttributeName, true);
            this.ExpandColumnsLeft = reader.GetAttributeValue<bool>(ExpandColumnsLeftAttributeName, true);
            this.ExpandRowsBelow = reader.GetAttributeValue<bool>(ExpandRowsBelowAttributeName, true);
            this.RefreshOnExpand = reader.GetAttributeValue<bool>(RefreshOnExpandAttributeName, true);
            this.UpdateExpandedElementsOnRefresh = reader.GetAttributeValue<bool>(UpdateExpandedElementsOnRefreshAttributeName, true);
            this.UpdateReportGroupsOnRefresh = reader.GetAttributeValue<bool>(UpdateReportGroupsOnRefreshAttributeName, defaultUpdateReportGroupsOnRefreshValue);

            // Moves one node past the start element, which leaves the reader after the element
            // when it is empty, as it is when WriteXml produced it.
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // XmlConvert writes bools as "true" or "false", the form the bool reads in ReadXml
            // expect.
            writer.WriteAttributeString(AreDatesRelativeByDefaultAttributeName, XmlConvert.ToString(this.AreDatesRelativeByDefault));
            writer.WriteAttributeString(AutoFitColumnsOnRefreshAttributeName, XmlConvert.ToString(this.AutoFitColumnsOnRefresh));
            writer.WriteAttributeString(RoundingAttributeName, XmlConvert.ToString((int)this.Rounding));
            writer.WriteAttributeString(DisplayZeroForBlankAttributeName, XmlConvert.ToString(this.DisplayZeroForBlank));
            writer.WriteAttributeString(ClearDataOnSaveAttributeName, XmlConvert.ToString(this.ClearDataOnSave));
            writer.WriteAttributeString(ExpandColumnsLeftAttributeName, XmlConvert.ToString(this.ExpandColumnsLeft));
            writer.WriteAttributeString(ExpandRowsBelowAttributeName, XmlConvert.ToString(this.ExpandRowsBelow));
            writer.WriteAttributeString(RefreshOnExpandAttributeName, XmlConvert.ToString(this.RefreshOnExpand));
            writer.WriteAttributeString(UpdateExpandedElementsOnRefreshAttributeName, XmlConvert.ToString(this.UpdateExpandedElementsOnRefresh));
            writer.WriteAttributeString(UpdateReportGroupsOnRefreshAttributeName, XmlConvert.ToString(this.UpdateReportGroupsOnRefresh));
        }
    }
}
