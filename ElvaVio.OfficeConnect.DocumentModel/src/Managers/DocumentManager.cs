/*
 * Keeps an in-memory registry of documents keyed by their Guid Id and serves as one place to raise
 * and subscribe to document and sheet events. Add, Create, Remove and the lookups all work on one
 * private dictionary. Of these registry methods, only Remove raises an event: DocumentRemoved,
 * with the manager as sender. The On… methods never touch the registry. They check that sender and
 * args are non-null and forward both unchanged to the matching event, so other components raise
 * events through the manager while subscribers listen in one place.
 */
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.DocumentModel.Managers
{
    public sealed class DocumentManager
    {
        /// <summary>
        /// Each event starts with an empty handler, so raising it never needs a null check, even
        /// with no subscribers.
        /// </summary>
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated = (d, e) => { };

        public event EventHandler<DocumentAddedEventArgs> DocumentAdded = (d, e) => { };

        public event EventHandler<DocumentEventArgs> DocumentRemoved = (d, e) => { };

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged = (d, e) => { };

        public event EventHandler<SheetChangedEventArgs> SheetChanged = (d, e) => { };

        public event EventHandler<SheetChangedEventArgs> SheetRefreshed = (d, e) => { };

        public int DocumentsCount => documents.Count;

        /// <summary>
        /// Only relays the args to DocumentCreated after the null checks; the document is not added
        /// to the registry here.
        /// </summary>
        public void OnDocumentCreated(object sender, DocumentCreatedEventArgs documentCreatedEventArgs)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }

            if (documentCreatedEventArgs == null)
            {
                throw new ArgumentNullException(nameof(documentCreatedEventArgs));
            }

            this.DocumentCreated(sender, documentCreatedEventArgs);
        }

        public void OnDocumentAdded(object sender, DocumentAddedEventArgs documentAddedEventArgs)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }

            if (documentAddedEventArgs == null)
            {
                throw new ArgumentNullException(nameof(documentAddedEventArgs));
            }

            this.DocumentAdded(sender, documentAddedEventArgs);
        }

        public void OnDocumentChanged(object sender, DocumentChangedEventArgs documentChangedEventArgs)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }

            if (documentChangedEventArgs == null)
            {
                throw new ArgumentNullException(nameof(documentChangedEventArgs));
            }

            this.DocumentChanged(sender, documentChangedEventArgs);
        }

        public void OnSheetChanged(object sender, SheetChangedEventArgs sheetChangedEventArgs)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }

            if (sheetChangedEventArgs == null)
            {
                throw new ArgumentNullException(nameof(sheetChangedEventArgs));
            }

            this.SheetChanged(sender, sheetChangedEventArgs);
        }

        /// <summary>
        /// Takes the same SheetChangedEventArgs type as OnSheetChanged but raises the separate
        /// SheetRefreshed event.
        /// </summary>
        public void OnSheetRefreshed(object sender, SheetChangedEventArgs sheetChangedEventArgs)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }

            if (sheetChangedEventArgs == null)
            {
                throw new ArgumentNullException(nameof(sheetChangedEventArgs));
            }

            this.SheetRefreshed(sender, sheetChangedEventArgs);
        }

        public bool TryGet(Guid id, out Document document)
        {
            return documents.TryGetValue(id, out document);
        }

        /// <summary>
        /// Returns null for Guid.Empty without consulting the registry, and also returns null for
        /// any id that is not registered.
        /// </summary>
        public Document GetDocument(Guid documentId)
        {
            if (documentId == Guid.Empty)
            {
                return null;
            }

            if (!TryGet(documentId, out var document))
            {
                return null;
            }

            return document;
        }

        /// <summary>
        /// Creates a new Document and registers it under its Id through Add. No event is raised
        /// here.
        /// </summary>
        public Document Create()
        {
            var result = new Document();
            Add(result);

            return result;
        }

        public bool Exists(Guid id)
        {
            return documents.ContainsKey(id);
        }

        public bool Exists(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            return Exists(document.Id);
        }

        /// <summary>
        /// The document is looked up first so that the removed instance can be passed to
        /// DocumentRemoved. An unknown id returns false and raises nothing.
        /// </summary>
        public bool Remove(Guid id)
        {
            if (!documents.TryGetValue(id, out var document))
            {
                return false;
            }

            if (documents.Remove(id))
            {
                this.DocumentRemoved(this, new DocumentEventArgs(document));
                return true;
            }

            return false;
        }

        public bool Remove(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            return Remove(document.Id);
        }

        /// <summary>
        /// Empties the registry without raising DocumentRemoved for any of the documents.
        /// </summary>
        public void RemoveAllDocuments()
        {
            documents.Clear();
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if a document with the same Id is already
        /// registered, so the same Id cannot be added twice.
        /// </summary>
        public void Add(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            documents.Add(document.Id, document);
        }

        /// <summary>
        /// Registry keyed by Document.Id; each Id maps to at most one document.
        /// </summary>
        private readonly Dictionary<System.Guid, Document> documents = new Dictionary<System.Guid, Document>();
    }
}
