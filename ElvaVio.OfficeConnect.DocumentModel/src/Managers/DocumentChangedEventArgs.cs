/*
 * Event data for one change to a document: the kind of change and the sheets it concerns. The
 * two-argument constructor fills Sheets with all of the document's sheets for the
 * definition-added, definition-changed and sheet-definition-changed kinds, and leaves it null for
 * every other kind. The other constructors chain to it and then replace Sheets with the single
 * sheet or the sequence they were given.
 */
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.DocumentModel.Managers
{
    public class DocumentChangedEventArgs : DocumentEventArgs
    {
        public IEnumerable<Sheet> Sheets {get; }

        public DocumentChangeType ChangeType { get; }

        public DocumentChangedEventArgs(Document document, DocumentChangeType changeType) : base(document)
        {
            this.ChangeType = changeType;

            if (this.ChangeType == DocumentChangeType.DefinitionAdded ||
                this.ChangeType == DocumentChangeType.DefinitionChanged ||
                this.ChangeType == DocumentChangeType.SheetDefinitionChanged)
            {
                this.Sheets = document.Sheets;
            }
        }

        public DocumentChangedEventArgs(Document document, Sheet sheet, DocumentChangeType changeType) : this(document, changeType)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }

            this.Sheets = new[] { sheet };
        }

        public DocumentChangedEventArgs(Document document, IEnumerable<Sheet> sheets, DocumentChangeType changeType) : this(document, changeType)
        {
            this.Sheets = sheets ?? throw new ArgumentNullException("sheets");
        }
    }
}
