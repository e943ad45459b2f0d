/*
 * Event data for a newly created document, paired with a required container name; a null name
 * throws ArgumentNullException.
 */
using System;

namespace ElvaVio.OfficeConnect.DocumentModel.Managers
{
    public class DocumentCreatedEventArgs : DocumentEventArgs
    {
        public string ContainerName { get; }

        public DocumentCreatedEventArgs(Document document, string containerName) : base(document)
        {
            this.ContainerName = containerName ?? throw new ArgumentNullException(nameof(containerName));
        }
    }
}
