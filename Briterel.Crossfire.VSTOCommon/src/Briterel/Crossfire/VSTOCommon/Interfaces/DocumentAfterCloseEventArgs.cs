/*
 * Event data for a document close, holding the closed container's identity and a settable
 * last-document flag.
 */
namespace Briterel.Crossfire.VSTOCommon.Interfaces;

using System;
using ElvaVio.Common;

public class DocumentAfterCloseEventArgs : EventArgs
{
    public Identity DocumentContainerIdentity { get; }

    public bool IsLastDocument { get; set; }

    public DocumentAfterCloseEventArgs(Identity documentIdentity)
    {
        // Null is rejected here, so the identity is never null.
        DocumentContainerIdentity = documentIdentity ?? throw new ArgumentNullException(nameof(documentIdentity));
    }
}
