using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Represents a service that provides methods for cell explorer.
    /// </summary>
    public interface ICellExplorerService
    {
        /// <summary>
        ///  Gets the cell exploration results.
        /// </summary>
        CellExplorerResult GetCellExplorerResult();

        /// <summary>
        /// Returns true when cell exploration is allowed.
        /// </summary>
        bool CanExploreCell();
    }
}
