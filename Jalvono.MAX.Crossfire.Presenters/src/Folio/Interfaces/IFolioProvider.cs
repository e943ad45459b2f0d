using System;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Jalvono.MAX.Common.Data.DocumentContent;

namespace Jalvono.MAX.Crossfire.Presenters.Folio.Interfaces
{
    /// <summary>
    /// Data provider of the folio presenter: the content sections of a document and their locks.
    /// </summary>
    public interface IFolioProvider
    {
        void UpdateContentSection(DocumentContainerIdentity documentContainerId, ContentData data);

        /// <summary>
        /// Whether the current user holds the edit lock of the document (Guid.Empty) or of one of
        /// its content sections.
        /// </summary>
        bool IsLockedForEdit(DocumentContainerIdentity documentContainerId, Guid id);
    }
}
