/*
 * Holds a folio cache part, a cell address and a replace flag as a plain settable record.
 */
using Jalvono.MAX.Common.Data;
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Common.Data.Folio;

namespace Jalvono.MAX.Crossfire.Managers
{
    public class ReportDefinitionApplyInfo
    {
        public NuggetFolioCache Part { get; set; }

        public CellAddress Address { get; set; }

        public bool Replace { get; set; }

    }
}
