/*
 * Holds stored browser sizes and a settable last connection Guid, with a Save operation.
 */
using ElvaVio.OfficeConnect.Common;
using System;

namespace ElvaVio.OfficeConnect.Clients.Interfaces
{
    public interface ISharedSettingsClient
    {
        WebBrowserSizeCollection BrowserSizes { get; }
        Guid LastConnectionId { get; set; }

        void Save();
    }
}
