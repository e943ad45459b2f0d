/*
 * Describes a closed workbook by identity and document id; a null identity is rejected, and
 * IsLastWorkbook is set by the close monitor when the final open workbook closes.
 */
using System;
using ElvaVio.Common;

namespace CrossfireDesigner
{
    class WorkbookAfterCloseEventArgs
    {
        public WorkbookAfterCloseEventArgs(Identity workbookIdentity, Guid documentId)
        {
            this.WorkbookIdentity = workbookIdentity ?? throw new ArgumentNullException(nameof(workbookIdentity));
            this.DocumentId = documentId;
        }

        public Identity WorkbookIdentity { get; }

        public Guid DocumentId { get; }

        public bool IsLastWorkbook { get; set; }
    }
}
