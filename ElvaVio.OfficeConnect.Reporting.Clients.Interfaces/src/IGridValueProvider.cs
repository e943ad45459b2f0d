using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Interface for abstracting out the actions from calling alter task that use grids, so that the tasks can work
    /// without directly accessing grids and thus can run non-interactively with no grids at all.
    /// </summary>
    public interface IGridValueProvider
    {
        /// <summary>
        /// Returns the value of one cell, with or without a grid behind it.
        /// </summary>
        object GetValue(CellAddress cellAddress);
    }
}
