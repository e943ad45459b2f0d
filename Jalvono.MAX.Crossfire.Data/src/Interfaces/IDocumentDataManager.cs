/*
 * Declares access to a document's data: the whole ExcelDocumentData, the active design sheet info,
 * and its content sections. Most members are keyed by a DocumentContainerIdentity.
 */
using Jalvono.MAX.Crossfire.Data.Document;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using System.Collections.Generic;

using ElvaVio.OfficeConnect.Reporting.Clients;

namespace Jalvono.MAX.Crossfire.Data.Interfaces
{
    public interface IDocumentDataManager
    {
        // --------------------------------------------------
        // ---  Full ExcelDocument Methods ---
        void SetFolioChanged(DocumentContainerIdentity documentContainerId, bool value);
        /// <summary>
        /// This getter and the first GetActiveDesignSheetInfo overload take no container identity,
        /// unlike the overload that follows them.
        /// </summary>
        ExcelDocumentData GetExcelDocumentData();
        ClientDesignSheetInfo GetActiveDesignSheetInfo();
        ClientDesignSheetInfo GetActiveDesignSheetInfo(DocumentContainerIdentity documentContainerId);
        void ClearDocument(DocumentContainerIdentity documentContainerId);

        // --------------------------------------------------
        // --- Content ---
        ContentDocument GetContentDocument(DocumentContainerIdentity documentContainerId);
        void UpdateContentSection(DocumentContainerIdentity documentContainerId, ContentData data);
        List<ContentSection> GetContentSections(DocumentContainerIdentity documentContainerId);

        /// <summary>
        /// Reports whether a document exists for the identity.
        /// </summary>
        bool HasDocument(DocumentContainerIdentity documentContainerId);
    }
}
