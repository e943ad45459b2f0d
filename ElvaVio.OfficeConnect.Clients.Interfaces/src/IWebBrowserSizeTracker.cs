/*
 * Tracks a width and height per Uri, which can be read, updated or cleared, and ends with
 * CompleteTracking.
 */
using System;

namespace ElvaVio.OfficeConnect.Clients.Interfaces
{
    public interface IWebBrowserSizeTracker
    {
        void ClearSize(Uri url);
        void CompleteTracking();
        (int width, int height) GetSize(Uri url);
        void UpdateSize(Uri url, int width, int height);
    }
}
