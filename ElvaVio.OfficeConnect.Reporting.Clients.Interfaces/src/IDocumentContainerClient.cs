using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// One open document in the host, found by identity, full name or document id.
    /// </summary>
    public interface IDocumentContainerClient
    {
        Identity Identity { get; }

        object TopLevelWindow { get; }

        string FullName { get; }

        ILocationManager LocationManager { get; }

        IntPtr WindowHandle { get; }

        Guid GetDocumentId();

        void SetDocumentId(Guid value);

        bool IsReportingWorkbook { get; }

        /// <summary>
        /// Tell the application that accounting for changes in this workbook has been stored.
        /// </summary>
        void StoreVersion();
    }
}
