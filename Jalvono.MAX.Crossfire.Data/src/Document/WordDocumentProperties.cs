/*
 * Fixed settings that describe Word documents to the hosting client. They supply object types,
 * .docx extensions, dialog filter strings, a settings file name, a metadata cache name and feature
 * flags. The container identity is supplied by the caller and cannot be null; every other member
 * returns a constant. Compared with Excel, the feature flags are mostly reversed: sections,
 * orphans and Excel linking are on, while hierarchies, queries and the query-view tool strip are
 * off.
 */
using System;

using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;

using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace Jalvono.MAX.Crossfire.Data.Document
{
    public class WordDocumentProperties : IDocumentProperties
    {
        /// <summary>
        /// Throws ArgumentNullException for a null identity, so ContainerId is never null
        /// afterward.
        /// </summary>
        public WordDocumentProperties(DocumentContainerIdentity containerId)
        {
            ContainerId = containerId ?? throw new ArgumentNullException(nameof(containerId));
        }

        public DocumentContainerIdentity ContainerId { get; }

        public bool SupportsSections
        {
            get { return true; }
        }

        public bool SupportsOrphans
        {
            get { return true; }
        }

        public bool SupportsHierarchies
        {
            get { return false; }
        }

        public bool SupportsQueries
        {
            get { return false; }
        }

        public ObjectType GetDocumentObjectType()
        {
            return ObjectType.WordFolio;
        }

        public ObjectType GetLocalDocumentObjectType()
        {
            return ObjectType.WordLocalFolio;
        }

        public string GetLocalFileExtension()
        {
            return ".docx";
        }

        /// <summary>
        /// The save filter offers only .docx, while the open filter also accepts .docm.
        /// </summary>
        public string GetLocalFileSaveFilterOption()
        {
            return CommonStrings.ProductName + " (*.docx)|*.docx";
        }

        public string GetLocalFileSaveDefaultExt()
        {
            return ".docx";
        }

        public string GetLocalFileOpenFilterOption()
        {
            return CommonStrings.ProductName + " (*.docx;*.docm)|*.docx;*.docm";
        }

        public string GetLocalFileOpenDefaultExt()
        {
            return ".docx";
        }

        public string GetWorkspaceFileNamePrefix()
        {
            return "WordSettings.xml";
        }

        public string GetMetaDataCacheName()
        {
            return "CrossfireWord";
        }

        public bool SupportsRoundBasedWorkFlow
        {
            get { return false; }
        }

        public bool SupportsExcelLinking
        {
            get { return true; }
        }

        /// <summary>
        /// Word uses 0 here, while ExcelDocumentProperties uses 1.
        /// </summary>
        public int NodeLableIndexOffset
        {
            get
            {
                return 0;
            }
        }

        public bool SupportsQueryViewToolStrip
        {
            get { return false; }
        }

        public OfficeAppType ApplicationType
        {
            get { return OfficeAppType.Word; }
        }

        public string DefaultFileName
        {
            get { return "Document1"; }
        }
    }
}
