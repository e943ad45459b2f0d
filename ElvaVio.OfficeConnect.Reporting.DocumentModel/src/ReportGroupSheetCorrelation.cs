namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    using System;
    using System.Xml;
    using System.Xml.Linq;

    using ElvaVio.Common;

    /// <summary>
    /// Represents a correlation between a sheet and report group that exists on it.
    /// </summary>
    internal class ReportGroupSheetCorrelation : Tuple<Guid, Guid>, IDeepCloneable<ReportGroupSheetCorrelation>
    {
        /// <summary>
        /// Element identifier for xml serialization.
        /// </summary>
        private const string ElementName = "info";

        /// <summary>
        /// Sheet identifier attribute name for xml serialization.
        /// </summary>
        private const string SheetIdAttributeName = "sheetId";

        /// <summary>
        /// Group identifier attribute name for xml serialization.
        /// </summary>
        private const string GroupIdAttributeName = "groupId";

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupSheetCorrelation" /> class.
        /// </summary>
        /// <param name="sheetId">Identifier of the sheet where the group exists.</param>
        /// <param name="groupId">Identifier of the report group on a specific sheet.</param>
        public ReportGroupSheetCorrelation(Guid sheetId, Guid groupId)
            : base(sheetId, groupId)
        {
        }

        /// <summary>
        /// Sheet identifier component.
        /// </summary>
        public Guid SheetId => this.Item1;

        /// <summary>
        /// Report group identifier component.
        /// </summary>
        public Guid GroupId => this.Item2;

        /// <summary>
        /// Serializes the <see cref="ReportGroupSheetCorrelation"/> to XML.
        /// </summary>
        /// <returns>XML that represents the report group.</returns>
        internal XElement ToXml()
        {
            // Guids are written with XmlConvert so FromXml can parse them back into the same
            // values.
            return new XElement(
                ElementName,
                new XAttribute(SheetIdAttributeName, XmlConvert.ToString(this.SheetId)),
                new XAttribute(GroupIdAttributeName, XmlConvert.ToString(this.GroupId)));
        }

        /// <summary>
        /// Deserializes the <see cref="ReportGroupSheetCorrelation"/> from XML.
        /// </summary>
        /// <param name="element">XML to deserialize from.</param>
        /// <returns>Report group existing on a specified sheet.</returns>
        internal static ReportGroupSheetCorrelation FromXml(XElement element)
        {
            // Throws on any other element name.
            element.AssertName(ElementName);

            // A missing attribute gives Guid.Empty rather than an exception.
            return new ReportGroupSheetCorrelation(
                element.GetAttributeValue(SheetIdAttributeName, Guid.Empty),
                element.GetAttributeValue(GroupIdAttributeName, Guid.Empty));
        }

        /// <summary>
        /// Provides a deep clone of the report group sheet correlation.
        /// </summary>
        /// <returns>A deep clone of this report group sheet correlation.</returns>
        public ReportGroupSheetCorrelation DeepClone()
        {
            return new ReportGroupSheetCorrelation(this.SheetId, this.GroupId);
        }
    }
}
