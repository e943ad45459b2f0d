/*
 * Hands out one DialogsClient per document container identity. A client is created on the first
 * request for an identity, and every later request for an equal identity gets that same instance
 * back.
 */
using System;
using System.Collections.Generic;

using ElvaVio.OfficeConnect.Reporting.Clients;

namespace Briterel.Crossfire.WordDesigner
{
    sealed class DialogsClientProvider
    {
        public DialogsClient GetDialogsClient(DocumentContainerIdentity documentContainerIdentity)
        {
            if (documentContainerIdentity == null)
            {
                throw new ArgumentNullException("documentContainerIdentity");
            }

            DialogsClient dialogsClient;
            // The lookup depends on how DocumentContainerIdentity defines equality. Nothing in
            // this class removes entries, so each client stays stored for the life of the
            // provider.
            if (!this.dialogsClients.TryGetValue(documentContainerIdentity, out dialogsClient))
            {
                dialogsClient = new DialogsClient();
                this.dialogsClients[documentContainerIdentity] = dialogsClient;
            }

            return dialogsClient;
        }

        private readonly Dictionary<DocumentContainerIdentity, DialogsClient> dialogsClients = new Dictionary<DocumentContainerIdentity, DialogsClient>();
    }
}
