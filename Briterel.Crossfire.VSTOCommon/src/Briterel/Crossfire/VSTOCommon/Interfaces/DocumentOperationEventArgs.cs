/*
 * Base event data that holds only the document path, stored as given, with null allowed.
 */
namespace Briterel.Crossfire.VSTOCommon.Interfaces;

using System;

public class DocumentOperationEventArgs : EventArgs
{
    public string DocumentPath { get; }

    public DocumentOperationEventArgs(string documentPath)
    {
        this.DocumentPath = documentPath;
    }
}
