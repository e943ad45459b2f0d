using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using System.Diagnostics;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    [DebuggerDisplay("Column:{CellAddress.Column}")]
    internal class ColumnLocation: CellLocation
    {
        public ColumnLocation(ColumnLocationInfo columnLocationInfo) : base(columnLocationInfo)
        {
        }

        public ColumnLocation()
        {
        }

        public override Location DeepClone()
        {
            // The clone keeps only the column and the sheet information. It is built from the
            // current column and SheetInfo values rather than sharing the original location info.
            return new ColumnLocation(new ColumnLocationInfo(CellAddress.Column, SheetLocation.SheetInfo));
        }
    }
}
