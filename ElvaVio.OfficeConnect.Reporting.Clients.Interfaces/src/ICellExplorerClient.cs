/*
 * Shows a cell explorer result to the user.
 */
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ICellExplorerClient
    {
        void ShowCellExplorer(CellExplorerResult result);
    }
}
