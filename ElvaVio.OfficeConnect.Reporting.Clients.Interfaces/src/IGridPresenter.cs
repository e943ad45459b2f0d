using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Spreadsheet;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Interface for the concept of grid for grid-based reporting. This is not Excel, but could be Excel.
    /// 
    /// CONTRACT: this abstraction assumes that all interactions happen on the application's UI thread.
    /// 
    /// CONTRACT: client code is responsible for providing a profile to be selected when using this.
    /// </summary>
    public interface IGridPresenter
    {
        /// <summary>
        /// Actions performed on behalf of user in query controller.
        /// </summary>
        void Update(CellValueItemCollection newCellValues);

        /// <summary>
        /// Actions performed on behalf of user in query controller.
        /// </summary>
        void Update(CellValueItemCollection newCellValues, bool overwrite);

        /// <summary>
        /// Actions performed on behalf of user in query controller.
        /// </summary>
        void Update(CellValueItemCollection newCellValues, bool overwrite, bool autoFitColumns);

        /// <summary>
        /// The aggregator will be automatically disposed.
        /// </summary>
        void Update(ICellValueItemAggregator batchAggregator, bool overwrite, bool autoFitColumns);

        /// <summary>
        /// Formatting helpers for cells; SetColor applies one RangeFormat to all given addresses.
        /// </summary>
        void BoldCells(IEnumerable<CellAddress> cellAddresses);
        void SetColor(IEnumerable<CellAddress> addresses, RangeFormat format);
        RangeFormat GetFormatting(CellAddress cellAddress);
    }
}
