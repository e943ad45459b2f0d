/*
 * Auto-fits column widths, either from cell addresses or from column numbers.
 */
using ElvaVio.OfficeConnect.Common;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IAutoFitColumn
    {
        void AutoFitColumnWidths(IEnumerable<CellAddress> cells);

        void AutoFitColumns(IEnumerable<int> columns);
    }
}
