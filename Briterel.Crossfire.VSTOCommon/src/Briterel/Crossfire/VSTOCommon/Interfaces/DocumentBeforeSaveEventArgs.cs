/*
 * Event data raised before a save: the base class holds the path, and this class adds the
 * container identity and a save-as flag.
 */
namespace Briterel.Crossfire.VSTOCommon.Interfaces;

using ElvaVio.OfficeConnect.Reporting.Clients;

public class DocumentBeforeSaveEventArgs : DocumentOperationEventArgs
{
    public DocumentContainerIdentity DocumentContainerIdentity { get; }

    public bool SaveAs { get; }

    public DocumentBeforeSaveEventArgs(
        DocumentContainerIdentity documentContainerIdentity,
        string documentPath,
        bool saveAs)
        : base(documentPath)
    {
        this.SaveAs = saveAs;

        // No null check is made, so the identity may be null.
        this.DocumentContainerIdentity = documentContainerIdentity;
    }
}
