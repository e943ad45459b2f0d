/*
 * Shared string constants for the XML element and attribute names used when documents, sheets and
 * their definitions are serialized, so that readers and writers use the same spelling and casing.
 * For example, SheetDefinition writes and expects its parts wrapper under
 * PartCollectionElementName.
 */
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    internal static class DocumentElementNames
    {
        public const string IdAttributeName = "Id";
        public const string NameAttributeName = "Name";
        /// <summary>
        /// This differs from NameAttributeName only in case. XML names are case-sensitive, so the
        /// two cannot be swapped.
        /// </summary>
        public const string NameElementName = "name";
        public const string DocumentElementName = "document";
        public const string DocumentDefinitionCollectionElementName = "documentDefinitions";
        public const string SheetElementName = "sheet";
        public const string SheetCollectionElementName = "sheets";
        public const string SheetDefinitionCollectionElementName = "sheetDefinitions";
        public const string PartCollectionElementName = "parts";
        public const string LocationElementName = "Location";
        public const string VersionElementName = "version";
        public const string CreatedByElementName = "createdBy";
        public const string ModifiedByElementName = "modifiedBy";
        public const string CreatedDateElementName = "createdDate";
        public const string ModifiedDateElementName = "modifiedDate";
    }
}
