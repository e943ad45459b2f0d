/*
 * Declares lookup of a sheet's report cells, either as ReportCell objects or as the CellAddresses
 * for given Locations.
 */
using System.Collections.Generic;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public interface IReportCellProvider
    {
        IEnumerable<ReportCell> GetReportCells(Sheet sheet);
        IEnumerable<CellAddress> GetReportCellAddresses(Sheet sheet, IEnumerable<Location> locations);
    }
}
