using System;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    /// Sheet Parts Changed Event Args.
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class SheetPartsChangedEventArgs : EventArgs
    {
    }
}
