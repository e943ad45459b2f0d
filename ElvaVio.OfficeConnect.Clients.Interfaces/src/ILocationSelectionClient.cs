/*
 * Selects a location by sheet name, by name and cell address, or by sheet Guid and address.
 */
using ElvaVio.OfficeConnect.Common;
using System;

namespace ElvaVio.OfficeConnect.Clients.Interfaces
{
    public interface ILocationSelectionClient
    {
        void SelectLocation(string sheet);
        void SelectLocation(string sheet, CellAddress address);
        void SelectLocation(Guid sheetKey, CellAddress address);
    }
}
