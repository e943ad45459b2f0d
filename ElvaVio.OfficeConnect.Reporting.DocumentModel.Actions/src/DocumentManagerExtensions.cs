/*
 * Finds the document tied to a workbook container through the id the container stores. A container
 * whose id is Guid.Empty has no document yet. In that case GetOrCreateDocument creates one, writes
 * its id and version back to the container and raises the created event, while GetDocument and
 * GetReportDocumentDefinition return null. GetOrCreateReportingDocument builds on
 * GetOrCreateDocument and adds a ReportDocumentDefinition once. AddDocument registers a document
 * built elsewhere and raises the added event.
 */
using ElvaVio.OfficeConnect.DocumentModel;
using System;

using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public static class DocumentManagerExtensions
    {
        public static Document GetOrCreateDocument(this DocumentManager documentManager, IDocumentContainerClient containerClient)
        {
            if (containerClient == null)
            {
                throw new ArgumentNullException(nameof(containerClient));
            }

            if (documentManager == null)
            {
                throw new ArgumentNullException(nameof(documentManager));
            }

            // Guid.Empty means the container was never linked to a document; any other id must
            // already be held by the manager, or the lookup below throws instead of creating a
            // second document.
            var documentId = containerClient.GetDocumentId();

            Document document;

            if (documentId == Guid.Empty)
            {
                document = documentManager.Create();
                // The id is written back before the created event fires, so a handler that reads
                // the container's id sees the new document.
                containerClient.SetDocumentId(document.Id);

                // Store the federated version number in the newly created document.
                containerClient.StoreVersion();

                documentManager.OnDocumentCreated(documentManager, new DocumentCreatedEventArgs(document, containerClient.FullName));
            }
            else if (!documentManager.TryGet(documentId, out document))
            {
                throw new InvalidOperationException("Document id not found in manager.");
            }

            return document;
        }

        /// <summary>
        /// Has no null checks of its own; GetOrCreateDocument throws for a null argument before any
        /// definition work.
        /// </summary>
        public static Document GetOrCreateReportingDocument(this DocumentManager documentManager, IDocumentContainerClient containerClient, DateTime reportDate, int adapterId)
        {
            // Get the workbook's document, creating it if it does not exist yet.
            Document document = documentManager.GetOrCreateDocument(containerClient);

            // If we don't have a report document definition, create one and add to the doc.
            if (document.GetDefinition<ReportDocumentDefinition>() == null)
            {
                // Runs only when the document has no report definition yet, so later calls keep
                // the existing definition and ignore reportDate and adapterId; options start from
                // a fresh ReportOptions passed through ReadSettingsProxy.
                var reportDefinition = new ReportDocumentDefinition(reportDate, adapterId, ReportOptionsExtensions.ReadSettingsProxy(new ReportOptions()));
                document.AddDefinition(reportDefinition);

                documentManager.OnDocumentChanged(documentManager, new DocumentChangedEventArgs(document, DocumentChangeType.DefinitionAdded));
            }

            return document;
        }

        public static void AddDocument(this DocumentManager documentManager, Document document, IDocumentContainerClient containerClient)
        {
            // The default overload always stores the document's id and version in the container.
            AddDocument(documentManager, document, containerClient, true);
        }

        public static void AddDocument(this DocumentManager documentManager, Document document, IDocumentContainerClient containerClient, bool setIdAndVersion)
        {
            if (containerClient == null)
            {
                throw new ArgumentNullException(nameof(containerClient));
            }

            if (documentManager == null)
            {
                throw new ArgumentNullException(nameof(documentManager));
            }

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            documentManager.Add(document);

            // With false the container keeps whatever id and version it already has, but the
            // document is still added and the added event still fires.
            if (setIdAndVersion)
            {
                containerClient.SetDocumentId(document.Id);

                // Store the federated version number in the added document.
                containerClient.StoreVersion();
            }

            documentManager.OnDocumentAdded(documentManager, new DocumentAddedEventArgs(document, containerClient.FullName));
        }

        public static Document GetDocument(this DocumentManager documentManager, IDocumentContainerClient containerClient)
        {
            if (containerClient == null)
            {
                throw new ArgumentNullException(nameof(containerClient));
            }

            if (documentManager == null)
            {
                throw new ArgumentNullException(nameof(documentManager));
            }

            var documentId = containerClient.GetDocumentId();

            Document document;

            // Returns null both for an unlinked container and for an id the manager does not hold;
            // unlike GetOrCreateDocument, it never throws for an unknown id.
            if (documentId != Guid.Empty && documentManager.TryGet(documentId, out document))
            {
                return document;
            }

            return null;
        }

        public static ReportDocumentDefinition GetReportDocumentDefinition(this DocumentManager documentManager, IDocumentContainerClient containerClient)
        {
            // Checks documentManager before containerClient, so when both are null the exception
            // names documentManager, the reverse of the other methods.
            if (documentManager == null)
            {
                throw new ArgumentNullException(nameof(documentManager));
            }

            if (containerClient == null)
            {
                throw new ArgumentNullException(nameof(containerClient));
            }

            var documentId = containerClient.GetDocumentId();

            if (documentId != Guid.Empty)
            {
                Document document;
                // The TryGet result is not checked; the null-conditional gives null when document
                // comes back null, and otherwise GetDefinition's result, which is null when no
                // report definition was added.
                documentManager.TryGet(documentId, out document);
                return document?.GetDefinition<ReportDocumentDefinition>();
            }

            return null;
        }
    }
}
