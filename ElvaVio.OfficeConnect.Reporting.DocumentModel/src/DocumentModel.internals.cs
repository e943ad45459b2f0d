/*
 * Shared names and enumerations for the report document model: XML element and attribute names,
 * the results of replace and time-relativity operations, suppression flags, system label codes,
 * content and hierarchy kinds, and a location-keyed contract for report definitions.
 * ReportPart.ReadXml matches child element names against these constants, and WriteXml writes
 * suppressions under one of them. Changing a value therefore changes both what is written and what
 * is recognised on load.
 */
using ElvaVio.OfficeConnect.DocumentModel;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    #region Enumerations
    /// <summary>
    /// The element and attribute names used in the report document XML. ReportPart.ReadXml compares
    /// each child's LocalName with these values, so an element whose name no longer matches its
    /// constant is skipped on load without any error.
    /// </summary>
    internal static class ReportDocumentXmlNames
    {
        public const string CriteriaElementName = "criteria";
        public const string LabelElementName = "label";
        public const string ReportPartElementName = "reportPart";
        public const string ReportDocumentDefinitionElementName = "reportDocumentDefinition";
        public const string ReportSheetDefinitionElementName = "reportSheetDefinition";
        public const string ReportPartContentElementName = "reportDefinitionInfo";
        public const string SuppressionsElementName = "suppressions";
        /// <summary>
        /// TypeAttributeName and HierarchyTypeAttributeName both hold "type".
        /// </summary>
        public const string TypeAttributeName = "type";
        public const string TextElementName = "text";
        public const string GroupsElementName = "groups";
        public const string GroupElementName = "group";
        public const string TiersElementName = "tiers";
        public const string TierElementName = "tier";
        public const string ElementsElementName = "elements";
        public const string ElementElementName = "element";
        public const string LastModifedDateElementName = "LastModifiedDate";
        public const string LastUpdatedDateElementName = "LastUpdatedDate";
        public const string HierarchyPartsElementName = "hierarchyParts";
        public const string HierarchyPartElementName = "hierarchyPart";
        public const string HierarchyPartChildrenElementName = "children";
        public const string HierarchyDepthAttributeName = "depth";
        public const string HierarchyExpandAfterAttributeName = "expandAfter";
        public const string HierarchyTypeAttributeName = "type";
        public const string HierarchyOptionsElementName = "options";
        public const string PartNodeElementName = "partNode";
        public const string PartIdAttributeName = "partId";
        public const string ParentEntitiesElementName = "parentEntities";
    }

    /// <summary>
    /// ReportPart.Replace returns the criteria's own result unchanged, as a value of this enum.
    /// </summary>
    public enum ReplaceResult
    {
        NoMatchFound,
        MultipleElementsOfSameTypeNotAllowed,
        Success,
        Canceled,
        NoReplacementMadeBecauseOfGroup,
        NoReplacementMadeBecauseOfHierarchy
    }

    public enum SwitchTimeElementRelativityResult
    {
        Unknown,
        Failed,
        NotFound,
        Canceled,
        NoReplacementMadeBecauseOfGroup,
        Success
    }

    /// <summary>
    /// Flag values combine with bitwise OR; for example, ZeroRows | BlankRows is 0x0A. No member
    /// uses the lowest bit, 0x01.
    /// </summary>
    [Flags]
    public enum ReportSuppressions
    {
        None = 0x00,
        ZeroRows = 0x02,
        ZeroColumns = 0x04,
        BlankRows = 0x08,
        BlankColumns = 0x10
    }

    #endregion

    /// <summary>
    /// Each code is given explicitly, so stored numbers keep their meaning. No member has the value
    /// 10, so casting 10 to this enum gives an unnamed value.
    /// </summary>
    public enum SystemLabel : int
    {
        SystemDate = 0,
        SystemTime = 1,
        LastRefreshDate = 2,
        LastRefreshTime = 3,
        ReportingDate = 4,
        CreationDate = 5,
        CreationTime = 6,
        LastModifiedDate = 7,
        LastModifiedTime = 8,
        BookName = 9,
        ReportingDateShort = 11,
        ReportingDateLong = 12,
        Rounding = 13,
        RepeatingReportElement = 14
    }

    /// <summary>
    /// Gets, checks, updates and removes report part content by location, and exposes the current
    /// data instance. RemoveDefinition takes several locations in one call.
    /// </summary>
    public interface IReportDefinitionContentManager
    {
        DataInstance CurrentInstance { get; }

        ReportPartContent GetReportDefinition(Locations.Location location);

        bool HasReportDefinition(Locations.Location location);

        void UpdateDefinition(Locations.Location location, ReportPartContent reportDefinitionInfo);

        void RemoveDefinition(IEnumerable<Locations.Location> locations);

        IEnumerable<ILocationInfo> PrepareApplyLocations(IEnumerable<ILocationInfo> locations);
    }

    public enum ContentType
    {
        Element,
        Label,
        LabelSuppression,
        ZeroSuppression,
        NullSuppression,
        RoundingSuppression
    }

    public enum HierarchyType
    {
        None,
        ExpandToLevel,
        ExpandToLeafLevel,
        ExpandAll
    }
}
