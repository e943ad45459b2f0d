/*
 * Base event data holding the affected Document, which must be non-null. The Added, Created and
 * Changed event data derive from it.
 */
using System;

namespace ElvaVio.OfficeConnect.DocumentModel.Managers
{
    public class DocumentEventArgs : EventArgs
    {
        public Document Document { get; }

        public DocumentEventArgs(Document document)
        {
            this.Document = document ?? throw new ArgumentNullException(nameof(document));
        }
    }
}
