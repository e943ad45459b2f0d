/*
 * Event data for a document being added. It carries the document and its container name, and both
 * must be non-null.
 */
using System;

namespace ElvaVio.OfficeConnect.DocumentModel.Managers
{
    public class DocumentAddedEventArgs : DocumentEventArgs
    {
        public string ContainerName { get; }

        public DocumentAddedEventArgs(Document document, string containerName) : base(document)
        {
            this.ContainerName = containerName ?? throw new ArgumentNullException(nameof(containerName));
        }
    }
}
