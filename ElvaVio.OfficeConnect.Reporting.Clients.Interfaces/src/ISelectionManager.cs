namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ISelectionManager
    {
        /// <summary>
        /// Store the current selection locations.
        /// </summary>
        void StoreLocationSelection();

        /// <summary>
        /// Reselect the previous location selection.
        /// </summary>
        void RestoreLocationSelection();

        /// <summary>
        /// Clear all data related to location-based selection.
        /// 
        /// This should be done anytime the workbook structure might change.
        /// </summary>
        void ClearSelection();
    }
}
