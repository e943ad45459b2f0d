/*
 * Collects single cell value items through AddItem and gives them back grouped into
 * CellValueItemCollection batches.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    public interface ICellValueItemAggregator
    {
        void AddItem(CellValueItem cellValueItem);
        IEnumerable<CellValueItemCollection> GetCellValueItems();
    }
}
