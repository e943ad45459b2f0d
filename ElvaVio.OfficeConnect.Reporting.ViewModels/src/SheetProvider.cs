using System;
using System.Collections.Generic;

using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Gives the lazily loaded sheets of a document their content: each sheet is read from its
    /// own XML data store in the workbook the first time it is asked for.
    /// </summary>
    public class SheetProvider : ISheetProvider
    {
        private readonly Dictionary<Guid, IXmlDataStoreClient<Sheet>> sheetDataStoreClients = new Dictionary<Guid, IXmlDataStoreClient<Sheet>>();

        public void AddSheetXmlDataStoreClient(Guid sheetId, IXmlDataStoreClient<Sheet> sheetDataStoreClient)
        {
            this.sheetDataStoreClients[sheetId] = sheetDataStoreClient ?? throw new ArgumentNullException(nameof(sheetDataStoreClient));
        }

        /// <summary>
        /// Null for a sheet that has no store registered.
        /// </summary>
        public Sheet GetSheet(Guid id)
        {
            return this.sheetDataStoreClients.TryGetValue(id, out var sheetDataStoreClient)
                ? sheetDataStoreClient.GetContent()
                : null;
        }
    }
}
